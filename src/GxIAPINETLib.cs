namespace GxIAPINET
{
    using System;
    using System.Runtime.InteropServices;

    //////////////////////
    // SDK enumerations //
    //////////////////////

    #region Enumerations

    public enum GX_VALID_BIT_LIST
    {
        /// <summary>
        /// Each member names an 8-bit window of the raw pixel, and its value equals the lowest bit
        /// kept, so the kept byte is the pixel shifted right by that value. For example, a 12-bit
        /// pixel 0x0ABC with GX_BIT_4_11 keeps 0xAB.
        /// </summary>
        GX_BIT_0_7 = 0,   /// < 0-7 bit valid.
        GX_BIT_1_8 = 1,   /// < 1-8 bit valid.
        GX_BIT_2_9 = 2,   /// < 2-9 bit valid.
        GX_BIT_3_10 = 3,   /// < 3-10 bit valid.
        GX_BIT_4_11 = 4,   /// < 4-11 bit valid.
        GX_BIT_5_12 = 5,   /// < 5-12 bit valid.
        GX_BIT_6_13 = 6,   /// < 6-13 bit valid.
        GX_BIT_7_14 = 7,   /// < 7-14 bit valid.
        /// <summary>
        /// GX_BIT_8_15 is the window that makes sense only for data wider than 12 bits.
        /// </summary>
        GX_BIT_8_15 = 8,   /// < 8-15 bit valid.
    }
    #endregion

    /////////////////////////
    // SDK structures      //
    /////////////////////////
    #region Structures

    internal struct GX_U3V_DEVICE_INFO
    {    
        /// <summary>
        /// Field order and every SizeConst must match the native struct byte for byte, since the
        /// marshaller copies fields in declaration order. Arrays passed to native code must have
        /// exactly this length, or marshalling fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chVendorName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chModelName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chManufacturerInfo;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chDeviceVersion;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chSerialNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chUserDefinedName;

        /// <summary>
        /// The 64 UInt32 values reserve 256 bytes, which keeps the total size equal to the native
        /// layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    internal struct GX_U3V_INTERFACE_INFO
    {    
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chInterfaceID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chDisplayName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chSerialNumber;

        /// <summary>
        /// The description is 256 bytes, unlike the 64-byte identifier fields; resizing it shifts
        /// every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] szDescription;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    internal struct GX_U3V_SPECIAL_INTERFACE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chModelName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chInterfaceID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chDisplayName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chSerialNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] szDescription;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    internal struct GX_USB_DEVICE_INFO //USB设备信息
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chVendorName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chModelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chManufacturerInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chDeviceVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    internal struct GX_USB_INTERFACE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chInterfaceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chDisplayName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] szDescription;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    internal struct GX_USB_SPECIAL_INTERFACE_INFO {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chModelName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chInterfaceID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chDisplayName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Byte[] chSerialNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Byte[] szDescription;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    internal struct MONO_IMG_PROCESS
    {
        /// <summary>
        /// These flags are Byte rather than bool because a managed bool marshals as four bytes by
        /// default, which would misplace the fields that follow.
        /// </summary>
        public Byte bDefectivePixelCorrect;
        public Byte bSharpness;
        public Byte bAccelerate;
        public float fSharpFactor;
        /// <summary>
        /// The marshaller copies only this pointer, not the table it points to. The table must hold
        /// nLutLength entries and stay alive and unmoved for the whole native call.
        /// </summary>
        public IntPtr pProLut;
        public UInt16 nLutLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] reserved;
    }

    /// <summary>
    /// Field order and types must match the native struct exactly. The two enum fields marshal as
    /// their underlying integer.
    /// </summary>
    internal struct STATIC_DEFECT_CORRECTION
    {
        public UInt32 nImgWidth;                ///图像宽度
        public UInt32 nImgHeight;               ///图像高度
        public UInt32 nImgOffsetX;              ///水平偏移
        public UInt32 nImgOffsetY;              ///垂直偏移
        public UInt32 nImgWidthMax;             ///相机传感器能采集的最大宽度
        public GX_PIXEL_COLOR_FILTER nBayerType;///图像的bayer格式
        public GX_ACTUAL_BITS emActualBits;     ///图像的有效比特位数
    }

    #endregion

}
