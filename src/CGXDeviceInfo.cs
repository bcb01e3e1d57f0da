/*
 * Holds a camera's identity, transport and network details as plain strings that start as "" and
 * are filled in by up to three steps. The constructor reads the enumeration record, SetInterface
 * adds the NIC side for a GigE interface, and SetDeviceInfo overwrites everything from the by-IP
 * record. The getters only return stored values, so what a caller sees depends on which of these
 * ran and in what order. The raw union bytes are turned into the record that matches the device
 * class by __ReadRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// A camera's info: read from the one record of a GX_FULL_DEVICE_INFO that its device class
    /// names, or, for a GigE camera opened by IP without enumeration, from a
    /// GEV_DEVICE_INFO_INTERNAL. The NIC fields come from the interface the camera was found on.
    /// Fields a transport does not have stay empty.
    /// </summary>
    class CGXDeviceInfo : IGXDeviceInfo
    {
        private string m_strVendorName = "";
        private string m_strModelName = "";
        private string m_strSN = "";
        private string m_strDisplayName = "";
        private string m_strDeviceID = "";
        private string m_strUserID = "";
        /// <summary>
        /// The constructor and SetDeviceInfo both overwrite this and the device class, so these
        /// defaults are replaced on both construction paths.
        /// </summary>
        private GX_ACCESS_STATUS m_emAccessStatus = GX_ACCESS_STATUS.GX_ACCESS_STATUS_UNKNOWN;
        private GX_DEVICE_CLASS_LIST m_emDeviceClass = GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_UNKNOWN;
        private string m_strMAC = "";
        private string m_strIP = "";
        private string m_strSubnetMask = "";
        private string m_strGateway = "";
        private string m_strNICMAC = "";
        private string m_strNICIP = "";
        private string m_strNICSubnetMask = "";
        private string m_strNICGateway = "";
        private string m_strNICDescription = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stFullDeviceInfo">The record the interface reported</param>
        public CGXDeviceInfo(GX_FULL_DEVICE_INFO stFullDeviceInfo)
        {
            m_emDeviceClass = stFullDeviceInfo.emDevType;
            m_emAccessStatus = stFullDeviceInfo.emAccessStatus;

            // The device class decides which record layout the raw bytes are read as. An unknown
            // class keeps the class and access status but leaves every string empty.
            switch (m_emDeviceClass)
            {
                case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV:
                    // devInfo holds raw bytes shared by all transports and is reinterpreted here
                    // as the GigE layout.
                    GX_FULL_GEV_DEVICE_INFO stGEVInfo = __ReadRecord<GX_FULL_GEV_DEVICE_INFO>(stFullDeviceInfo.devInfo);
                    __SetNames(stGEVInfo.chVendorName, stGEVInfo.chModelName, stGEVInfo.chSerialNumber,
                        stGEVInfo.chDisplayName, stGEVInfo.chDeviceID, stGEVInfo.chUserDefinedName);
                    // Only the first element of each address array is used.
                    m_strIP = UtilsHelper.UInt32ToIPString(stGEVInfo.nCurrentIp[0]);
                    m_strSubnetMask = UtilsHelper.UInt32ToIPString(stGEVInfo.nCurrentSubNetMask[0]);
                    m_strGateway = UtilsHelper.UInt32ToIPString(stGEVInfo.nDefaultGateWay[0]);
                    m_strMAC = UtilsHelper.UInt64ToMacString(stGEVInfo.nMacAddress[0]);
                    break;
                // The U3V, USB2 and CXP branches set only the names; the address fields stay "".
                case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_U3V:
                    GX_FULL_U3V_DEVICE_INFO stU3VInfo = __ReadRecord<GX_FULL_U3V_DEVICE_INFO>(stFullDeviceInfo.devInfo);
                    __SetNames(stU3VInfo.chVendorName, stU3VInfo.chModelName, stU3VInfo.chSerialNumber,
                        stU3VInfo.chDisplayName, stU3VInfo.chDeviceID, stU3VInfo.chUserDefinedName);
                    break;
                case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_USB2:
                    GX_FULL_USB_DEVICE_INFO stUSBInfo = __ReadRecord<GX_FULL_USB_DEVICE_INFO>(stFullDeviceInfo.devInfo);
                    __SetNames(stUSBInfo.chVendorName, stUSBInfo.chModelName, stUSBInfo.chSerialNumber,
                        stUSBInfo.chDisplayName, stUSBInfo.chDeviceID, stUSBInfo.chUserDefinedName);
                    break;
                case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_CXP:
                    GX_FULL_CXP_DEVICE_INFO stCXPInfo = __ReadRecord<GX_FULL_CXP_DEVICE_INFO>(stFullDeviceInfo.devInfo);
                    __SetNames(stCXPInfo.chVendorName, stCXPInfo.chModelName, stCXPInfo.chSerialNumber,
                        stCXPInfo.chDisplayName, stCXPInfo.chDeviceID, stCXPInfo.chUserDefinedName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the info of a GigE camera that was opened by IP without enumeration.
        /// </summary>
        public void SetDeviceInfo(GEV_DEVICE_INFO_INTERNAL stDeviceInfo)
        {
            // Unlike the constructor, this overwrites the class, status, camera addresses and NIC
            // fields in a single step.
            __SetNames(stDeviceInfo.chVendorName, stDeviceInfo.chModelName, stDeviceInfo.chSerialNumber,
                stDeviceInfo.chDisplayName, stDeviceInfo.chDeviceID, stDeviceInfo.chUserDefinedName);
            m_emAccessStatus = stDeviceInfo.accessStatus;
            m_emDeviceClass = stDeviceInfo.emDevType;
            m_strMAC = UtilsHelper.UInt64ToMacString(stDeviceInfo.nMacAddress);
            // The IP, mask and gateway are cast to UInt32 before conversion; the interface IP
            // below is passed as is.
            m_strIP = UtilsHelper.UInt32ToIPString((UInt32)stDeviceInfo.nCurrentIp);
            m_strSubnetMask = UtilsHelper.UInt32ToIPString((UInt32)stDeviceInfo.nCurrentSubNetMask);
            m_strGateway = UtilsHelper.UInt32ToIPString((UInt32)stDeviceInfo.nDefaultGateWay);
            m_strNICMAC = UtilsHelper.UInt64ToMacString(stDeviceInfo.nInterfaceMac);
            m_strNICIP = UtilsHelper.UInt32ToIPString(stDeviceInfo.nInterfaceIP);
            m_strNICSubnetMask = UtilsHelper.UInt32ToIPString(stDeviceInfo.nInterfaceSubMask);
            m_strNICGateway = UtilsHelper.UInt32ToIPString(stDeviceInfo.nInterfaceGateWay);
            m_strNICDescription = stDeviceInfo.chInterfaceDesc;
        }

        /// <summary>
        /// Takes the NIC side of a GigE camera from the interface it was found on.
        /// </summary>
        public void SetInterface(CGXInterface objInterface)
        {
            // The cast requires GetInterfaceInfo to return a CGXInterfaceInfo; any other type
            // throws InvalidCastException.
            CGXInterfaceInfo objInterfaceInfo = (CGXInterfaceInfo)objInterface.GetInterfaceInfo();
            // For any transport other than GigE the NIC fields keep their current values.
            if (objInterfaceInfo.GetType() != GX_TL_TYPE_LIST.GX_TL_TYPE_GEV)
            {
                return;
            }
            m_strNICMAC = objInterfaceInfo.GetMacAddress();
            m_strNICIP = objInterfaceInfo.GetIP();
            m_strNICSubnetMask = objInterfaceInfo.GetSubnetMask();
            m_strNICGateway = objInterfaceInfo.GetGateway();
            m_strNICDescription = objInterfaceInfo.GetDescription();
        }

        public override string GetVendorName() { return m_strVendorName; }
        public override string GetModelName() { return m_strModelName; }
        public override string GetSN() { return m_strSN; }
        public override string GetDisplayName() { return m_strDisplayName; }
        public override string GetDeviceID() { return m_strDeviceID; }
        public override string GetUserID() { return m_strUserID; }
        public override GX_ACCESS_STATUS GetAccessStatus() { return m_emAccessStatus; }
        public override GX_DEVICE_CLASS_LIST GetDeviceClass() { return m_emDeviceClass; }
        public override string GetMAC() { return m_strMAC; }
        public override string GetIP() { return m_strIP; }
        public override string GetSubnetMask() { return m_strSubnetMask; }
        public override string GetGateway() { return m_strGateway; }
        public override string GetNICMAC() { return m_strNICMAC; }
        public override string GetNICIP() { return m_strNICIP; }
        public override string GetNICSubnetMask() { return m_strNICSubnetMask; }
        public override string GetNICGateway() { return m_strNICGateway; }
        public override string GetNICDescription() { return m_strNICDescription; }

        /// <summary>
        /// Values are stored exactly as given, so a null string from a record reaches the getters
        /// unchanged.
        /// </summary>
        private void __SetNames(string strVendorName, string strModelName, string strSN,
            string strDisplayName, string strDeviceID, string strUserID)
        {
            m_strVendorName = strVendorName;
            m_strModelName = strModelName;
            m_strSN = strSN;
            m_strDisplayName = strDisplayName;
            m_strDeviceID = strDeviceID;
            m_strUserID = strUserID;
        }

        /// <summary>
        /// Reads one transport record from the raw bytes of the union.
        /// </summary>
        private static T __ReadRecord<T>(byte[] arrRaw)
        {
            // Pinning keeps the array at a fixed address while PtrToStructure reads from it. The
            // finally block frees the pin even if marshalling throws.
            GCHandle hRaw = GCHandle.Alloc(arrRaw, GCHandleType.Pinned);
            try
            {
                // Reads Marshal.SizeOf(T) bytes from the start of the array, so the raw union must
                // be at least that long.
                return Marshal.PtrToStructure<T>(hRaw.AddrOfPinnedObject());
            }
            finally
            {
                hRaw.Free();
            }
        }
    }
}
