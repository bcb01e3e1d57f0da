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
        /// <summary>
        /// The 8-bit window of data that is already 8 bits wide; the same window as GX_BIT_0_7.
        /// </summary>
        VALID8_BIT = GX_BIT_0_7,
    }

    /// <summary>
    /// Status codes of the camera library. The managed classes throw the same codes for the same
    /// conditions.
    /// </summary>
    public enum GX_STATUS_LIST
    {
        GX_STATUS_SUCCESS = 0,
        GX_STATUS_ERROR = -1,
        GX_STATUS_NOT_FOUND_TL = -2,
        GX_STATUS_NOT_FOUND_DEVICE = -3,
        GX_STATUS_OFFLINE = -4,
        GX_STATUS_INVALID_PARAMETER = -5,
        GX_STATUS_INVALID_HANDLE = -6,
        GX_STATUS_INVALID_CALL = -7,
        GX_STATUS_INVALID_ACCESS = -8,
        GX_STATUS_NEED_MORE_BUFFER = -9,
        GX_STATUS_ERROR_TYPE = -10,
        GX_STATUS_OUT_OF_RANGE = -11,
        GX_STATUS_NOT_IMPLEMENTED = -12,
        GX_STATUS_NOT_INIT_API = -13,
        GX_STATUS_TIMEOUT = -14,
        GX_STATUS_NOT_ENOUGH_MEMORY = -15,
        GX_STATUS_INSUFFICIENT_MEMORY = -16
    }

    /// <summary>
    /// How a camera is opened. Only one exclusive opener is allowed at a time.
    /// </summary>
    public enum GX_ACCESS_MODE
    {
        GX_ACCESS_READONLY = 2,
        GX_ACCESS_CONTROL = 3,
        GX_ACCESS_EXCLUSIVE = 4
    }

    /// <summary>
    /// The access a camera allows, as enumeration reports it.
    /// </summary>
    public enum GX_ACCESS_STATUS
    {
        GX_ACCESS_STATUS_UNKNOWN = 0,
        GX_ACCESS_STATUS_READWRITE = 1,
        GX_ACCESS_STATUS_READONLY = 2,
        GX_ACCESS_STATUS_NOACCESS = 3
    }

    /// <summary>
    /// The transport a camera is reached through.
    /// </summary>
    public enum GX_DEVICE_CLASS_LIST
    {
        GX_DEVICE_CLASS_UNKNOWN = 0,
        GX_DEVICE_CLASS_USB2 = 1,
        GX_DEVICE_CLASS_GEV = 2,
        GX_DEVICE_CLASS_U3V = 3,
        GX_DEVICE_CLASS_CXP = 4,
        GX_DEVICE_CLASS_CL = 5
    }

    /// <summary>
    /// The type of a feature node.
    /// </summary>
    public enum GX_FEATURE_TYPE
    {
        GX_FEATURE_INT = 1,
        GX_FEATURE_FLOAT = 2,
        GX_FEATURE_ENUM = 3,
        GX_FEATURE_BOOL = 4,
        GX_FEATURE_STRING = 5,
        GX_FEATURE_BUFFER = 6,
        GX_FEATURE_COMMAND = 7
    }

    /// <summary>
    /// Bayer interpolation: NEIGHBOUR takes each missing colour from the nearest pixel of that
    /// colour, BILINEAR averages all pixels of that colour in the 3x3 neighbourhood.
    /// </summary>
    public enum GX_BAYER_CONVERT_TYPE_LIST
    {
        GX_RAW2RGB_NEIGHBOUR = 0,
        GX_RAW2RGB_BILINEAR = 1
    }

    /// <summary>
    /// The number of significant bits in a raw pixel.
    /// </summary>
    public enum GX_ACTUAL_BITS
    {
        GX_ACTUAL_BITS_8 = 8,
        GX_ACTUAL_BITS_10 = 10,
        GX_ACTUAL_BITS_12 = 12,
        GX_ACTUAL_BITS_14 = 14,
        GX_ACTUAL_BITS_16 = 16
    }

    /// <summary>
    /// The byte order of a three-channel pixel.
    /// </summary>
    public enum DX_RGB_CHANNEL_ORDER
    {
        DX_ORDER_RGB = 0,
        DX_ORDER_BGR = 1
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

    /// <summary>
    /// One entry of an enumeration feature: its value and its symbol. 8 + 64 + 32 = 104 bytes.
    /// </summary>
    internal struct GX_ENUM_VALUE_ITEM
    {
        public Int64 nCurValue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strCurSymbolic;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Int32[] reserved;
    }

    /// <summary>
    /// An enumeration feature: the current entry, then nSupportedNum entries of the 64 slots.
    /// </summary>
    internal struct GX_ENUM_VALUE
    {
        public GX_ENUM_VALUE_ITEM stCurValue;
        public UInt32 nSupportedNum;
        public Int32 nReserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public GX_ENUM_VALUE_ITEM[] nArrySupportedValue;
    }

    /// <summary>
    /// A float feature: 4 × 8 + 4 + 16 + 16 bytes, padded to 72.
    /// </summary>
    internal struct GX_FLOAT_VALUE
    {
        public double dCurValue;
        public double dMin;
        public double dMax;
        public double dInc;
        public Int32 bIncIsValid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szUnit;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int32[] reserved;
    }

    /// <summary>
    /// One entry of a feature name list, 64 bytes.
    /// </summary>
    internal struct GX_FEATURE_NAME
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strFeatureName;
    }

    /// <summary>
    /// Settings of DxRaw8ImgProcess. The flags are Byte, as in MONO_IMG_PROCESS; parrCC points
    /// to the nCCBufLength-byte colour matrix and pProLut to the nLutLength-byte table.
    /// </summary>
    internal struct COLOR_IMG_PROCESS
    {
        public Byte bDefectivePixelCorrect;
        public Byte bDenoise;
        public Byte bSharpness;
        public Byte bAccelerate;
        public IntPtr parrCC;
        public Byte nCCBufLength;
        public float fSharpFactor;
        public IntPtr pProLut;
        public UInt16 nLutLength;
        public GX_BAYER_CONVERT_TYPE_LIST cvType;
        public GX_PIXEL_COLOR_FILTER emLayOut;
        public Byte bFlip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] reserved;
    }

    /// <summary>
    /// A user-set colour matrix: output channel r, g or b is the sum of the input channels times
    /// the gains of its row (fGainRR is red from red, fGainRG red from green, and so on).
    /// </summary>
    public struct COLOR_TRANSFORM_FACTOR
    {
        public float fGainRR;
        public float fGainRG;
        public float fGainRB;
        public float fGainGR;
        public float fGainGG;
        public float fGainGB;
        public float fGainBR;
        public float fGainBG;
        public float fGainBB;
    }

    /// <summary>
    /// A CXP interface, laid out like its GEV and U3V siblings.
    /// </summary>
    internal struct GX_CXP_INTERFACE_INFO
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

    /// <summary>
    /// A CXP interface's special info; ui32InitFlag sits where the GEV sibling has its IP.
    /// </summary>
    internal struct GX_CXP_SPECIAL_INTERFACE_INFO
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] ui32InitFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 63)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// One camera as an interface reports it: its class, its access status, then the 1024-byte
    /// union that holds the GX_FULL_CXP/GEV/U3V/USB_DEVICE_INFO record its class names. The union
    /// is carried as raw bytes, as in GX_DEVICE_INFO, so the marshaller fills no overlapping
    /// reference fields; CGXDeviceInfo reads the one record the class names.
    /// </summary>
    internal struct GX_FULL_DEVICE_INFO
    {
        public GX_DEVICE_CLASS_LIST emDevType;
        public GX_ACCESS_STATUS emAccessStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public Byte[] devInfo;
    }

    /// <summary>
    /// Managed only: the info of a GigE camera that was opened by IP without being enumerated,
    /// read from its features.
    /// </summary>
    internal struct GEV_DEVICE_INFO_INTERNAL
    {
        public string chVendorName;
        public string chModelName;
        public string chSerialNumber;
        public string chDisplayName;
        public string chDeviceID;
        public string chUserDefinedName;
        public GX_ACCESS_STATUS accessStatus;
        public GX_DEVICE_CLASS_LIST emDevType;
        public UInt64 nMacAddress;
        public UInt64 nCurrentIp;
        public UInt64 nCurrentSubNetMask;
        public UInt64 nDefaultGateWay;
        public UInt32 nInterfaceIP;
        public UInt32 nInterfaceSubMask;
        public UInt32 nInterfaceGateWay;
        public UInt64 nInterfaceMac;
        public string chInterfaceDesc;
    }

    #endregion

}
