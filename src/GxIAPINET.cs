/*
 * Declares the managed bindings for two native libraries: a struct that mirrors a
 * device-information record, a class of static P/Invoke stubs for device discovery, feature
 * access, acquisition and callbacks, and a class of image-processing stubs. Each stub is resolved
 * from the DLL named in its class's strDllName the first time it is called, so a missing library
 * shows up as DllNotFoundException at that call rather than at startup. Handles come back as
 * IntPtr values through ref parameters and are handed to later calls, so these classes keep no
 * state of their own. Every stub reports its outcome only through its Int32 return value.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// With no StructLayout attribute, a C# struct defaults to sequential layout, so emDevType, the
    /// five reserved values and the DevInfo union are marshaled in declaration order.
    /// </summary>
    struct GX_DEVICE_INFO
    {
        public GX_DEVICE_CLASS_LIST emDevType;
        /// <summary>
        /// ByValArray places exactly five 32-bit values (20 bytes) inline in the native record. The
        /// managed array therefore has to exist, which the constructor ensures;
        /// default(GX_DEVICE_INFO) leaves it null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public uint[] nReserved;
        public DevInfo deviceInfo;

        /// <summary>
        /// The argument's value is ignored. Calling this constructor instead of using
        /// default(GX_DEVICE_INFO) allocates every array at its marshaled length before the struct
        /// is passed by ref to GXGetDeviceInfo.
        /// </summary>
        public GX_DEVICE_INFO(int anyNum)
        {
            emDevType = GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_UNKNOWN;

            nReserved = new uint[5];

            // The 0 is ignored here as well; it only selects the allocating constructor.
            deviceInfo = new DevInfo(0);
        }

        /// <summary>
        /// Every member sits at offset 0, so the members are overlapping views of the same native
        /// bytes, like a C union. The unmanaged size is set by the largest member, the 1024-byte
        /// nReserved.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DevInfo
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
            public byte[] stCXPDevInfo;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 664)]
            public byte[] stGEVDevInfo;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
            public byte[] stU3VDevInfo;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
            public byte[] stUSBDevInfo;

            /// <summary>
            /// At 1024 bytes, this is the largest view, so it fixes the union's native size; the
            /// 640- and 664-byte views cover only a prefix of it.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] nReserved;

            /// <summary>
            /// Allocates each view at its declared SizeConst. The argument is ignored, as it is in
            /// the outer constructor.
            /// </summary>
            public DevInfo(int anyNum)
            {
                stCXPDevInfo = new byte[640];
                stGEVDevInfo = new byte[664];
                stU3VDevInfo = new byte[640];
                stUSBDevInfo = new byte[640];
                nReserved = new byte[1024];
            }
        }
    }

    class GxIAPI
    {
        /// <summary>
        /// Bare file name, so the DLL is found through the normal native library search path rather
        /// than a fixed location.
        /// </summary>
        private const string strDllName = @"GxIAPI.dll";

        /// <summary>
        /// Both take no arguments, and the returned Int32 is the only failure report, since none of
        /// the imports in this class sets SetLastError.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXInitLib")]
        public static extern Int32 GXInitLib();

        [DllImport(strDllName, EntryPoint = "GXCloseLib")]
        public static extern Int32 GXCloseLib();

        [DllImport(strDllName, EntryPoint = "GXSetLogType")]
        public static extern Int32 GXSetLogType(UInt32 ui32LogType);

        [DllImport(strDllName, EntryPoint = "GXGetLogType")]
        public static extern Int32 GXGetLogType(ref UInt32 ui32LogType);

        /// <summary>
        /// pszErrText is marshaled as a pointer to a single byte, so passing ref to element 0 of a
        /// byte array hands native code that array's storage; pSize travels by reference alongside
        /// it.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetLastError")]
        public static extern Int32 GXGetLastError(ref GX_STATUS_LIST pErrorCode, ref byte pszErrText, ref UInt32 pSize);

        /// <summary>
        /// Differs from GXUpdateAllDeviceList only by the leading UInt64 nTLType argument; both
        /// report a count through punNumDevices.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXUpdateAllDeviceListEx")]
        public static extern Int32 GXUpdateAllDeviceListEx(UInt64 nTLType, ref UInt32 punNumDevices, UInt32 nTimeOut);

        [DllImport(strDllName, EntryPoint = "GXUpdateAllDeviceList")]
        public static extern Int32 GXUpdateAllDeviceList(ref UInt32 punNumDevices, UInt32 nTimeOut);

        [DllImport(strDllName, EntryPoint = "GXGetInterfaceNum")]
        public static extern Int32 GXGetInterfaceNum(ref UInt32 punNumInterfaces);

        /// <summary>
        /// The struct is passed by reference, so the marshaler copies it in before the call and
        /// back out after it.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetInterfaceInfo")]
        public static extern Int32 GXGetInterfaceInfo(UInt32 nIndex, ref GX_INTERFACE_INFO pstInterfaceInfo);

        [DllImport(strDllName, EntryPoint = "GxGetInterfaceSpecialInfo")]
        public static extern Int32 GxGetInterfaceSpecialInfo(UInt32 nIndex, ref GX_INTERFACE_SPECIAL_INFO pstInterfaceInfo);

        [DllImport(strDllName, EntryPoint = "GXGetInterfaceInfoByDeviceHandle")]
        public static extern Int32 GXGetInterfaceInfoByDeviceHandle(IntPtr pDeviceHandle, ref GX_INTERFACE_SPECIAL_INFO pstInterfaceInfo);

        /// <summary>
        /// Despite its name, pstInterfaceInfo is a ref IntPtr and receives a raw handle value, not
        /// a structure.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetInterfaceHandle")]
        public static extern Int32 GXGetInterfaceHandle(UInt32 nIndex, ref IntPtr pstInterfaceInfo);

        /// <summary>
        /// GX_DEVICE_INFO contains arrays, so it is not blittable and is copied in and out. Build
        /// it with new GX_DEVICE_INFO(0) so every array has its marshaled length.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetDeviceInfo")]
        public static extern Int32 GXGetDeviceInfo(UInt32 nIndex, ref GX_DEVICE_INFO pstDeviceInfo);

        /// <summary>
        /// The device-info buffer is a raw IntPtr, so the caller allocates unmanaged memory for it
        /// and reads the records back with Marshal; infoCount is passed by reference next to it.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetDeviceInfoFromInterface")]
        public static extern Int32 GXGetDeviceInfoFromInterface(IntPtr pInterfaceHandle, IntPtr pstDeviceInfo, ref UInt32 infoCount);

        /// <summary>
        /// phDevice receives the device handle that later calls take as hDevice or hPort.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXOpenDevice")]
        public static extern Int32 GXOpenDevice(ref GX_OPEN_PARAM pOpenParam, ref IntPtr phDevice);

        [DllImport(strDllName, EntryPoint = "GXCloseDevice")]
        public static extern Int32 GXCloseDevice(IntPtr hDevice);

        [DllImport(strDllName, EntryPoint = "GXGetParentInterfaceFromDev")]
        public static extern Int32 GXGetParentInterfaceFromDev(IntPtr hDevice, ref IntPtr phLocalDev);

        [DllImport(strDllName, EntryPoint = "GXGetLocalDeviceHandleFromDev")]
        public static extern Int32 GXGetLocalDeviceHandleFromDev(IntPtr hDevice, ref IntPtr phLocalDev);

        [DllImport(strDllName, EntryPoint = "GXGetDataStreamNumFromDev")]
        public static extern Int32 GXGetDataStreamNumFromDev(IntPtr hDevice, ref UInt32 pnDSNum);

        /// <summary>
        /// nDSIndex chooses among the streams whose count GXGetDataStreamNumFromDev reports through
        /// pnDSNum.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetDataStreamHandleFromDev")]
        public static extern Int32 GXGetDataStreamHandleFromDev(IntPtr hDevice, UInt32 nDSIndex, ref IntPtr phDS);

        /// <summary>
        /// Each string buffer is paired with a length that is passed by ref, so the call both reads
        /// and reports buffer lengths; the library writes the text into the buffer.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetDevicePersistentIpAddress")]
        public static extern Int32 GXGetDevicePersistentIpAddress(IntPtr hDevice, System.Text.StringBuilder pszIP, ref UInt32 pnIPLength, System.Text.StringBuilder pszSubNetMask, ref UInt32 pnSubNetMaskLength, System.Text.StringBuilder pszDefaultGateWay, ref UInt32 pnDefaultGateWayLength);

        /// <summary>
        /// Without a CharSet setting, DllImport marshals these strings as ANSI char pointers in the
        /// system code page.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXSetDevicePersistentIpAddress")]
        public static extern Int32 GXSetDevicePersistentIpAddress(IntPtr hDevice, string pszIP, string pszSubNetMask, string pszDefaultGateWay);

        /// <summary>
        /// Every string argument, the MAC address included, goes out as an ANSI char pointer; the
        /// mode is passed by value as an enum.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGigEIpConfiguration")]
        public static extern Int32 GXGigEIpConfiguration(string strDeviceMacAddress, GX_IP_CONFIGURE_MODE emIpConfigMode, string pszIpAddress, string pszSubnetMask, string pszDefaultGateway,string pszUserID);

        [DllImport(strDllName, EntryPoint = "GXGigEForceIp")]
        public static extern Int32 GXGigEForceIp(string strDeviceMacAddress, string pszIpAddress, string pszSubnetMask, string pszDefaultGateway);

        [DllImport(strDllName, EntryPoint = "GXGigEResetDevice")]
        public static extern Int32 GXGigEResetDevice(string strDeviceMacAddress, GX_RESET_DEVICE_MODE ui32FeatureInfo);

        [DllImport(strDllName, EntryPoint = "GXGetPayLoadSize")]
        public static extern Int32 GXGetPayLoadSize(IntPtr hDStream, ref UInt32 punPacketSize);

        /// <summary>
        /// The path is converted to the ANSI code page, so characters outside that page cannot
        /// reach the native side through this entry point.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXFeatureSave")]
        public static extern Int32 GXFeatureSave(IntPtr hPort, string strFileName);

        /// <summary>
        /// A C# bool is marshaled by default as a 4-byte Win32 BOOL, and that holds for bVerify
        /// here and for every other bool parameter in these classes.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXFeatureLoad")]
        public static extern Int32 GXFeatureLoad(IntPtr hPort, string strFileName, bool bVerify);

        /// <summary>
        /// CharSet.Unicode sends the path as UTF-16. This is how the W variants carry file names
        /// that the ANSI versions cannot express.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXFeatureSaveW", CharSet = CharSet.Unicode)]
        public static extern Int32 GXFeatureSaveW(IntPtr hPort, string strFileName);

        [DllImport(strDllName, EntryPoint = "GXFeatureLoadW", CharSet = CharSet.Unicode)]
        public static extern Int32 GXFeatureLoadW(IntPtr hPort, string strFileName, bool bVerify);

        [DllImport(strDllName, EntryPoint = "GXUpdateDeviceList")]
        public static extern Int32 GXUpdateDeviceList(ref UInt32 punNumDevices, UInt32 nTimeOut);

        /// <summary>
        /// The info buffer is a raw IntPtr paired with a ref size, so the caller owns and sizes the
        /// unmanaged memory.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetAllDeviceBaseInfo")]
        public static extern Int32 GXGetAllDeviceBaseInfo(System.IntPtr pDeviceInfo, ref UInt32 pBufferSize);

        /// <summary>
        /// Same pattern as GXGetAllDeviceBaseInfo: a caller-allocated unmanaged buffer whose
        /// element count travels by reference in count.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetFeatureNameList")]
        public static extern Int32 GXGetFeatureNameList(IntPtr hPort, IntPtr pFeatureNameList, ref UInt32 count);

        [DllImport(strDllName, EntryPoint = "GXGetFeatureType")]
        public static extern Int32 GXGetFeatureType(IntPtr hPort, string strName, ref GX_FEATURE_TYPE type);

        [DllImport(strDllName, EntryPoint = "GXGetNodeAccessMode")]
        public static extern Int32 GXGetNodeAccessMode(IntPtr hPort, string strName, ref GX_NODE_ACCESS_MODE pemAccessMode);

        /// <summary>
        /// Reads go through a result struct passed by reference, while GXSetIntValue takes a bare
        /// Int64; the float, enum and string pairs below follow the same split.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetIntValue")]
        public static extern Int32 GXGetIntValue(IntPtr hPort, string strName, ref GX_INT_VALUE pstIntValue);

        [DllImport(strDllName, EntryPoint = "GXSetIntValue")]
        public static extern Int32 GXSetIntValue(IntPtr hPort, string strName, Int64 i64Value);

        [DllImport(strDllName, EntryPoint = "GXGetEnumValue")]
        public static extern Int32 GXGetEnumValue(IntPtr hPort, string strName, ref GX_ENUM_VALUE pstEnumValue);

        /// <summary>
        /// An enum can be set either as an Int64 entry value here or by its entry name through
        /// GXSetEnumValueByString.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXSetEnumValue")]
        public static extern Int32 GXSetEnumValue(IntPtr hPort, string strName, Int64 i64Value);

        [DllImport(strDllName, EntryPoint = "GXSetEnumValueByString")]
        public static extern Int32 GXSetEnumValueByString(IntPtr hPort, string strName, string strValue);

        [DllImport(strDllName, EntryPoint = "GXGetFloatValue")]
        public static extern Int32 GXGetFloatValue(IntPtr hPort, string strName, ref GX_FLOAT_VALUE pstFloatValue);

        [DllImport(strDllName, EntryPoint = "GXSetFloatValue")]
        public static extern Int32 GXSetFloatValue(IntPtr hPort, string strName, double dValue);

        /// <summary>
        /// pbValue is marshaled as a 4-byte BOOL, and the result is copied back into the managed
        /// bool after the call.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetBoolValue")]
        public static extern Int32 GXGetBoolValue(IntPtr hPort, string strName, ref bool pbValue);

        [DllImport(strDllName, EntryPoint = "GXSetBoolValue")]
        public static extern Int32 GXSetBoolValue(IntPtr hPort, string strName, bool bValue);

        [DllImport(strDllName, EntryPoint = "GXGetStringValue")]
        public static extern Int32 GXGetStringValue(IntPtr hPort, string strName, ref GX_STRING_VALUE pstStringValue);

        [DllImport(strDllName, EntryPoint = "GXSetStringValue")]
        public static extern Int32 GXSetStringValue(IntPtr hPort, string strName, string strValue);

        /// <summary>
        /// Takes only the feature name, because executing a command needs no value;
        /// GXSetCommandValueEx below has the same shape.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXSetCommandValue")]
        public static extern Int32 GXSetCommandValue(IntPtr hPort, string strName);

        [DllImport(strDllName, EntryPoint = "GXGetRegisterLength")]
        public static extern Int32 GXGetRegisterLength(IntPtr hPort, string strName, ref UInt64 pnSize);

        /// <summary>
        /// byte[] is blittable, so the marshaler pins the array and passes its address directly,
        /// and writes made by native code land in the caller's array.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGetRegisterValue")]
        public static extern Int32 GXGetRegisterValue(IntPtr hPort, string strName, byte[] pBuffer, ref UInt64 pnSize);

        [DllImport(strDllName, EntryPoint = "GXSetRegisterValue")]
        public static extern Int32 GXSetRegisterValue(IntPtr hPort, string strName, byte[] pBuffer, UInt64 pnSize);

        /// <summary>
        /// The buffer is a raw IntPtr, so nothing is pinned or copied by the marshaler; pnSize is
        /// passed by reference in both the read and the write.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXReadPort")]
        public static extern Int32 GXReadPort(IntPtr hPort, UInt64 ui64Address, IntPtr pBuffer, ref UInt64 pnSize);

        [DllImport(strDllName, EntryPoint = "GXWritePort")]
        public static extern Int32 GXWritePort(IntPtr hPort, UInt64 ui64Address, IntPtr pBuffer, ref UInt64 pnSize);
        
        [DllImport(strDllName, EntryPoint = "GXReadPortStacked")]
        public static extern Int32 GXReadPortStacked(IntPtr hPort, GX_REGISTER_STACK_ENTRY[] pstEntries, ref UInt64 piSize);

        [DllImport(strDllName, EntryPoint = "GXWritePortStacked")]
        public static extern Int32 GXWritePortStacked(IntPtr hPort, GX_REGISTER_STACK_ENTRY[] pstEntries, ref UInt64 pnSize); 

        /// <summary>
        /// The frame pointer comes back as a raw IntPtr, so the memory it points to is native
        /// memory that the marshaler neither copies nor frees.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXDQBuf")]
        public static extern Int32 GXDQBuf(IntPtr hDevice, ref IntPtr pFrameBuffer, UInt32 nTimeOut);

        [DllImport(strDllName, EntryPoint = "GXQBuf")]
        public static extern Int32 GXQBuf(IntPtr hDevice, IntPtr pFrameBuffer);

        /// <summary>
        /// The marshaler turns the delegate into a native function pointer that is valid only while
        /// the delegate object lives. The caller must keep a reference to it for as long as native
        /// code may invoke it.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXRegisterCaptureCallback")]
        public static extern Int32 GXRegisterCaptureCallback(IntPtr hDevice, IntPtr pUserParam, GXCaptureCallBack callBackFun);

        [DllImport(strDllName, EntryPoint = "GXUnregisterCaptureCallback")]
        public static extern Int32 GXUnregisterCaptureCallback(IntPtr hDevice);

        [DllImport(strDllName, EntryPoint = "GXGetImage")]
        public static extern Int32 GXGetImage(IntPtr hDevice, ref GX_FRAME_DATA pFrameData, UInt32 nTimeout);

        [DllImport(strDllName, EntryPoint = "GXFlushQueue")]
        public static extern Int32 GXFlushQueue(IntPtr hDevice);

        /// <summary>
        /// Unlike the reconnect and disconnect registrations, this one returns a callback handle
        /// through callBack, and that handle is what GXUnregisterDeviceOfflineCallback takes back.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXRegisterDeviceOfflineCallback")]
        public static extern Int32 GXRegisterDeviceOfflineCallback(IntPtr hDevice, IntPtr userParam, GXDeviceOfflineCallBack callBackFun, ref IntPtr callBack);

        [DllImport(strDllName, EntryPoint = "GXUnregisterDeviceOfflineCallback")]
        public static extern Int32 GXUnregisterDeviceOfflineCallback(IntPtr hDevice, IntPtr callBack);

        /// <summary>
        /// Unregistration takes only hDevice, so no handle needs to be kept; the delegate-lifetime
        /// rule stated for GXRegisterCaptureCallback still applies.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXRegisterDeviceReconnectCallback")]
        public static extern Int32 GXRegisterDeviceReconnectCallback(IntPtr hDevice, IntPtr userParam, GXDeviceReconnectCallBack callBackFun);

        [DllImport(strDllName, EntryPoint = "GXUnregisterDeviceReconnectCallback")]
        public static extern Int32 GXUnregisterDeviceReconnectCallback(IntPtr hDevice);

        [DllImport(strDllName, EntryPoint = "GXRegisterDeviceDisconnectCallback")]
        public static extern Int32 GXRegisterDeviceDisconnectCallback(IntPtr hDevice, IntPtr userParam, GXDeviceDisconnectCallBack callBackFun);

        [DllImport(strDllName, EntryPoint = "GXUnregisterDeviceDisconnectCallback")]
        public static extern Int32 GXUnregisterDeviceDisconnectCallback(IntPtr hDevice);

        /// <summary>
        /// The ANSI and W variants take the same arguments and differ only in how filePath is
        /// encoded.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXExportConfigFile")]
        public static extern Int32 GXExportConfigFile(IntPtr hDevice, string filePath);

        [DllImport(strDllName, EntryPoint = "GXImportConfigFile")]
        public static extern Int32 GXImportConfigFile(IntPtr hDevice, string filePath, bool bVerify);

        [DllImport(strDllName, EntryPoint = "GXExportConfigFileW", CharSet = CharSet.Unicode)]
        public static extern Int32 GXExportConfigFileW(IntPtr hDevice, string filePath);

        [DllImport(strDllName, EntryPoint = "GXImportConfigFileW", CharSet = CharSet.Unicode)]
        public static extern Int32 GXImportConfigFileW(IntPtr hDevice, string filePath, bool bVerify);

        [DllImport(strDllName, EntryPoint = "GXGetOptimalPacketSize")]
        public static extern Int32 GXGetOptimalPacketSize(IntPtr hDevice, ref UInt32 punPacketSize);


        /// <summary>
        /// The buffer count is 64-bit here, while most other counts in this class are UInt32.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXSetAcqusitionBufferNumber")]
        public static extern Int32 GXSetAcqusitionBufferNumber(IntPtr hDevice, UInt64 nBufferNum);

        [DllImport(strDllName, EntryPoint = "GXFlushEvent")]
        public static extern Int32 GXFlushEvent(IntPtr hDevice);

        [DllImport(strDllName, EntryPoint = "GXGetEventNumInQueue")]
        public static extern Int32 GXGetEventNumInQueue(IntPtr hDevice, ref UInt32 pnEventNum);

        /// <summary>
        /// pHCallBack receives a handle, and GXUnregisterFeatureCallbackByString needs both that
        /// handle and the same feature name to unregister.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXRegisterFeatureCallbackByString")]
        public static extern Int32 GXRegisterFeatureCallbackByString(IntPtr hPort, IntPtr pUserParam, GXFeatureCallBackByString callBackFun, string strfeatureName, ref IntPtr pHCallBack);

        [DllImport(strDllName, EntryPoint = "GXUnregisterFeatureCallbackByString")]
        public static extern Int32 GXUnregisterFeatureCallbackByString(IntPtr hPort, string strfeatureName, IntPtr pHCallBack);

        [DllImport(strDllName, EntryPoint = "GXStartGrab")]
        public static extern Int32 GXStartGrab(IntPtr hDsPort);

        [DllImport(strDllName, EntryPoint = "GXStopGrab")]
        public static extern Int32 GXStopGrab(IntPtr hDsPort);

        [DllImport(strDllName, EntryPoint = "GXSetCommandValueEx")]
        public static extern Int32 GXSetCommandValueEx(IntPtr hPort, string strFeatureName);


        /// <summary>
        /// pBuffer is a raw address, so a managed array passed here must be pinned by the caller,
        /// for example with GCHandle, for as long as native code may use it.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXRegisterBuffer")]
        public static extern Int32 GXRegisterBuffer(IntPtr hDevice,IntPtr pBuffer,uint pBufferSize,IntPtr pUserParam);

        [DllImport(strDllName, EntryPoint = "GXUnRegisterBuffer")]
        public static extern Int32 GXUnRegisterBuffer(IntPtr hDevice,IntPtr pBuffer);

    
        /// <summary>
        /// pResults is an unmanaged buffer supplied by the caller, and pNumResults travels by
        /// reference with it; both address strings are marshaled as ANSI.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGigEIssueActionCommand")]
        public static extern int GXGigEIssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, IntPtr pResults);

        /// <summary>
        /// Same as GXGigEIssueActionCommand, with an extra UInt64 actiontimeNs inserted before the
        /// address strings.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "GXGigEIssueScheduledActionCommand")]
        public static extern int GXGigEIssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, UInt64 actiontimeNs, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, IntPtr pResults);
    }

    /// <summary>
    /// Handle-based converter: DxImageFormatConvertCreate returns a handle by ref, the Set
    /// functions configure it, and DxImageFormatConvertDestroy releases it. The remaining stubs are
    /// stateless functions over caller buffers.
    /// </summary>
    class DxImageProc
    {
        private const string strDllName = @"DxImageProc.dll";

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertCreate")]
        public static extern Int32 DxImageFormatConvertCreate(ref IntPtr phandle);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertDestroy")]
        public static extern Int32 DxImageFormatConvertDestroy(IntPtr handle);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertSet3DCalibParam")]
        public static extern Int32 DxImageFormatConvertSet3DCalibParam(IntPtr handle, IntPtr pCalibParamBuffer,Int32 nBufferSize);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertSetYStep")]
        public static extern Int32 DxImageFormatConvertSetYStep(IntPtr handle, Double dY);

        /// <summary>
        /// Buffer sizes are Int32, so no buffer may exceed 2,147,483,647 bytes. For example, 16384
        /// × 16384 pixels at 8 bytes each is 2,147,483,648 bytes, one byte too many, even though
        /// the width and height fit in UInt32.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxImageFormatConvert")]
        public static extern Int32 DxImageFormatConvert(IntPtr handle, IntPtr pInputBuffer, Int32 nInBufferSize, IntPtr pOutputBuffer, Int32 nOutBufferSize, GX_PIXEL_FORMAT_ENTRY emInPixelFormat, UInt32 nImgWidth, UInt32 nImgHeight, bool bFlip);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertSetOutputPixelFormat")]
        public static extern Int32 DxImageFormatConvertSetOutputPixelFormat(IntPtr handle, GX_PIXEL_FORMAT_ENTRY emPixelFormat);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertSetAlphaValue")]
        public static extern Int32 DxImageFormatConvertSetAlphaValue(IntPtr handle, byte nAlphaValue);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertSetValidBits")]
        public static extern Int32 DxImageFormatConvertSetValidBits(IntPtr handle, GX_VALID_BIT_LIST emValidBits);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertSetInterpolationType")]
        public static extern Int32 DxImageFormatConvertSetInterpolationType(IntPtr handle, GX_BAYER_CONVERT_TYPE_LIST emCvtType);

        /// <summary>
        /// pBufferSize is an Int32 passed by reference, which matches the nOutBufferSize type that
        /// DxImageFormatConvert accepts.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertGetBufferSizeForConversion")]
        public static extern Int32 DxImageFormatConvertGetBufferSizeForConversion(IntPtr handle, GX_PIXEL_FORMAT_ENTRY emPixelFormat, UInt32 nImgWidth, UInt32 nImgHeight, ref Int32 pBufferSize);

        [DllImport(strDllName, EntryPoint = "DxImageFormatConvertGetOutputPixelFormat")]
        public static extern Int32 DxImageFormatConvertGetOutputPixelFormat(IntPtr handle, ref GX_PIXEL_FORMAT_ENTRY pemPixelFormat);

        /// <summary>
        /// STATIC_DEFECT_CORRECTION is passed by value, so it is copied in and nothing written to
        /// it comes back; the image-process structs below are passed by ref instead.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxStaticDefectCorrection")]
        public static extern Int32 DxStaticDefectCorrection(IntPtr pInputBuffer, IntPtr pOutputBuffer, STATIC_DEFECT_CORRECTION stDefectCorrection, IntPtr pDefectPosBuffer, UInt32 nDefectPosBufferSize);

        [DllImport(strDllName, EntryPoint = "DxRaw8toRGB24")]
        public static extern Int32 DxRaw8toRGB24(IntPtr pInputBuffer, IntPtr pOutputBuffer, UInt32 nWidth, UInt32 nHeight, GX_BAYER_CONVERT_TYPE_LIST cvtype, GX_PIXEL_COLOR_FILTER nBayerType, bool bFlip);

        [DllImport(strDllName, EntryPoint = "DxRaw16toRaw8")]
        public static extern Int32 DxRaw16toRaw8(IntPtr pInputBuffer, IntPtr pOutputBuffer, UInt32 nWidth, UInt32 nHeight, GX_VALID_BIT_LIST nValidBits);

        /// <summary>
        /// The processing struct is passed by ref, so any changes the native side makes are copied
        /// back into the caller's variable.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxRaw8ImgProcess")]
        public static extern Int32 DxRaw8ImgProcess(IntPtr pRaw8Buf, IntPtr pRgb24Buf, UInt32 nWidth, UInt32 nHeight, ref COLOR_IMG_PROCESS pstClrImgProc);

        [DllImport(strDllName, EntryPoint = "DxMono8ImgProcess")]
        public static extern Int32 DxMono8ImgProcess(IntPtr pRaw8Buf, IntPtr pRgb24Buf, UInt32 nWidth, UInt32 nHeight, ref MONO_IMG_PROCESS pstClrImgProc);

        [DllImport(strDllName, EntryPoint = "DxBrightness")]
        public static extern Int32 DxBrightness(IntPtr pInputBuffer, IntPtr pOutputBuffer, UInt32 nImagesize, UInt32 nFactor);

        [DllImport(strDllName, EntryPoint = "DxContrast")]
        public static extern Int32 DxContrast(IntPtr pInputBuffer, IntPtr pOutputBuffer, UInt32 nImagesize, UInt32 nFactor);

        /// <summary>
        /// The LUT length is a UInt16 here, a UInt32 in DxCalcCameraLutBuffer and an Int32 in
        /// DxGetGammatLut and DxGetContrastLut, so a length variable cannot be reused across these
        /// calls without conversion.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxGetLut")]
        public static extern Int32 DxGetLut(Int32 nContrastParam, double dGamma, Int32 nLightness, IntPtr pLut, ref UInt16 pLutLength);

        /// <summary>
        /// nLength is a byte, so the length it reports for parrCC is at most 255.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxCalcCCParam")]
        public static extern Int32 DxCalcCCParam(Int64 nColorCorrectionParam, Int16 nSaturation, IntPtr parrCC, byte nLength);
        
        [DllImport(strDllName, EntryPoint = "DxCalcUserSetCCParam")]
        public static extern Int32 DxCalcUserSetCCParam(ref COLOR_TRANSFORM_FACTOR pstColorTransformFactor, Int16 nSaturation, IntPtr parrCC, byte nLength);

        [DllImport(strDllName, EntryPoint = "DxGetGammatLut")]
        public static extern Int32 DxGetGammatLut(Double dGammaParam,IntPtr pGammaLut,ref Int32 pLutLength);

        [DllImport(strDllName, EntryPoint = "DxImageImprovmentEx")]
        public static extern Int32 DxImageImprovmentEx(IntPtr pInputBuffer, IntPtr pOutputBuffer, UInt32 nWidth, UInt32 nHeight,Int64 nColorCorrectionParam, IntPtr pContrastLut, IntPtr pGammaLut, DX_RGB_CHANNEL_ORDER emChannelOrder);

        [DllImport(strDllName, EntryPoint = "DxGetContrastLut")]
        public static extern Int32 DxGetContrastLut(Int32 nContrastParam, IntPtr pContrastLut, ref Int32 pLutLength);

        [DllImport(strDllName, EntryPoint = "DxCalcCameraLutBuffer")]
        public static extern Int32 DxCalcCameraLutBuffer(Int32 nContrastParam, double dGamma, Int32 nLightness,IntPtr pLut, ref UInt32 pnLutLength);

        /// <summary>
        /// The path is marshaled as ANSI, and this class has no Unicode variant of this call.
        /// </summary>
        [DllImport(strDllName, EntryPoint = "DxReadLutFile")]
        public static extern Int32 DxReadLutFile(string pchLutFilePath,IntPtr pLut,ref UInt32 pnLutLength);
    }
}
