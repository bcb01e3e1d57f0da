using System;
using System.Text;

namespace GxIAPINET
{
    class CGXInterfaceInfo : IGXInterfaceInfo
    {
        #region private Member

        private GX_TL_TYPE_LIST m_emInterFaceType = GX_TL_TYPE_LIST.GX_TL_TYPE_UNKNOWN;
        private UInt32 m_ui32InitFlag = 0;
        private String m_strGateway = null;
        private String m_strSubnetIPAddress = null;
        private String m_strSubnetMask = null;
        private String m_strMACAddress = null;
        private String m_strDisplayName = null;
        private String m_strSerialNumber = null;
        private String m_strInterFaceID = null;
        private String m_strDescription = null;
        private String m_strVendorName = null;
        private String m_strModelName = null;
        private IGXInterface m_pInterfaceHandle = null;

        //Interface Type table
        private String TLTypeMixedName = "Mixed";
        private String TLTypeCustomName = "Custom";
        private String TLTypeGEVName = "GEV";
        private String TLTypeCLName = "CL";
        private String TLTypeIIDCName = "IIDC";
        private String TLTypeUVCName = "UVC";
        private String TLTypeCXPName = "CXP";
        private String TLTypeCLHSName = "CLHS";
        private String TLTypeU3VName = "U3V";
        private String TLTypeETHERNETName = "Ethernet";
        private String TLTypePCIName = "PCI";

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stInterfaceInfo">Interface info</param>
        public CGXInterfaceInfo(GX_INTERFACE_SPECIAL_INFO stInterfaceInfo)
        {
            // Which union member is read depends on the transport type. Reading the wrong member
            // would interpret another transport's bytes.
            m_emInterFaceType = stInterfaceInfo.emTLayerType;
            // The init flag defaults to 0 and is set only for CXP interfaces.
            m_ui32InitFlag = 0;

            // CL and unrecognised types fill no strings, so their getters return null.
            switch (m_emInterFaceType)
            {
                case GX_TL_TYPE_LIST.GX_TL_TYPE_USB:
                    // The names are fixed-size ASCII arrays. Trailing NUL padding is trimmed so
                    // the strings end at their real text.
                    m_strModelName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.szDescription).TrimEnd('\0');
                    break;
                case GX_TL_TYPE_LIST.GX_TL_TYPE_GEV:
                    // Only the first entry of each GEV address array is used. The integers are
                    // formatted as dotted IP and MAC strings.
                    m_strSubnetIPAddress = UtilsHelper.UInt32ToIPString(stInterfaceInfo.ifInfo.stGEVIFInfo.nIp[0]);
                    m_strSubnetMask = UtilsHelper.UInt32ToIPString(stInterfaceInfo.ifInfo.stGEVIFInfo.nSubNetMask[0]);
                    m_strGateway = UtilsHelper.UInt32ToIPString(stInterfaceInfo.ifInfo.stGEVIFInfo.nGateWay[0]);
                    m_strMACAddress = UtilsHelper.UInt64ToMacString(stInterfaceInfo.ifInfo.stGEVIFInfo.nMacAddress[0]);
                    m_strModelName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.szDescription).TrimEnd('\0');
                    break;
                case GX_TL_TYPE_LIST.GX_TL_TYPE_U3V:
                    m_strModelName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.szDescription).TrimEnd('\0');
                    break;
                case GX_TL_TYPE_LIST.GX_TL_TYPE_CXP:
                    m_strModelName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.szDescription).TrimEnd('\0');
                    // The CXP init flag is taken from the first array element.
                    m_ui32InitFlag = stInterfaceInfo.ifInfo.stCXPIFInfo.ui32InitFlag[0];
                    break;
                case GX_TL_TYPE_LIST.GX_TL_TYPE_CL:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CGXInterfaceInfo()
        {
        }

        #region public function
        /// <summary>
        /// Get type of interface
        /// </summary>
        /// <returns>Return the type of interface</returns>
        public override GX_TL_TYPE_LIST GetType()
        {
            // This returns the transport type from construction. It is not the .NET runtime type.
            return m_emInterFaceType;
        }

        /// <summary>
        /// Get vendor name of interface
        /// </summary>
        /// <returns>Return the vendor name of interface</returns>
        public override String GetVendorName()
        {
            return m_strVendorName;
        }

        /// <summary>
        /// Get mode name of interface
        /// </summary>
        /// <returns>Return the mode name of interface</returns>
        public override string GetModelName()
        {
            return m_strModelName;
        }

        /// <summary>
        /// Get serial number of interface
        /// </summary>
        /// <returns>Return the serial number of interface</returns>
        public override string GetSerialNumber()
        {
            return m_strSerialNumber;
        }

        /// <summary>
        /// Get display name of interface
        /// </summary>
        /// <returns>Return the display name of interface</returns>
        public override string GetDisplayName()
        {
            return m_strDisplayName;
        }

        /// <summary>
        /// Get interface ID of interface
        /// </summary>
        /// <returns>Return the interface ID of interface</returns>
        public override string GetInterfaceID()
        {
            return m_strInterFaceID;
        }

        /// <summary>
        /// Get init flag of interface
        /// </summary>
        /// <returns>Return the init flag of interface</returns>
        public override UInt32 GetInitFlag()
        {
            // This is 0 for every interface except CXP, where it holds the reported flag.
            return m_ui32InitFlag;
        }

        /// <summary>
        /// Get IP address of interface
        /// </summary>
        /// <returns>Return the IP address of interface</returns>
        public String GetIP()
        {
            // IP, subnet mask, gateway and MAC are set only for GEV interfaces. For all other
            // types they are null.
            return m_strSubnetIPAddress;
        }

        /// <summary>
        /// Get subnet mask of interface
        /// </summary>
        /// <returns>Return the subnet mask of interface</returns>
        public String GetSubnetMask()
        {
            return m_strSubnetMask;
        }

        /// <summary>
        /// Get gateway
        /// </summary>
        /// <returns>Return the gateway</returns>
        public String GetGateway()
        {
            return m_strGateway;
        }

        /// <summary>
        /// Get MAC address of interface
        /// </summary>
        /// <returns>Return the MAC address of interface</returns>
        public String GetMacAddress()
        {
            return m_strMACAddress;
        }

        /// <summary>
        /// Get description of interface
        /// </summary>
        /// <returns>Return the description of interface</returns>
        public String GetDescription()
        {
            // The description is null for CL and unrecognised types.
            return m_strDescription;
        }
        #endregion
    }

}
