using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// An interface wraps one transport-layer handle. Its feature control and the device list
    /// gathered during enumeration are tied to that handle.
    /// </summary>
    class CGXInterface : IGXInterface
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ObjInterfaceInfo">Interface info</param>
        /// <param name="pHandle">Interface handle</param>
        public CGXInterface(CGXInterfaceInfo ObjInterfaceInfo, IntPtr pHandle)
        {
            m_pHandle = pHandle;
            m_objInterfaceInfo = ObjInterfaceInfo;
            m_featureControl = new CGXFeatureControl(pHandle);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CGXInterface()
        {
        }

        #region public function

        /// <summary>
        /// Get interface's handle
        /// </summary>
        /// <returns>Return interface's handle</returns>
        public IntPtr GetHandle()
        {
            return m_pHandle;
        }

        /// <summary>
        /// Get Interface information
        /// </summary>
        /// <returns> Return Interface information</returns>
        public override IGXInterfaceInfo GetInterfaceInfo()
        {        
            // Getters require the library to be initialised. GetHandle does not check this.
            ErrorHelper.CheckInit();
            return m_objInterfaceInfo;
        }

        /// <summary>
        /// Get interface device information
        /// </summary>
        /// <param name="listDeviceInfo">device information list</param>
        public override void GetAllDeviceInfo(List<IGXDeviceInfo> listDeviceInfo)
        {
            ErrorHelper.CheckInit();

            // The list must be empty so the result holds exactly this interface's devices. Entries
            // are appended, not replaced.
            if (listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_INVALID_PARAMETER, "listDeviceInfo must be empty");
            }

            listDeviceInfo.AddRange(m_listUpdateDeviceInfo);
        }

        /// <summary>
        /// Get the FeatureControl instance of interface
        /// </summary>
        /// <returns>Return the FeatureControl instance of interface</returns>
        public override IGXFeatureControl GetFeatureControl()
        {
            ErrorHelper.CheckInit();
            return m_featureControl;
        }

        /// <summary>
        /// Add device information found on the interface
        /// </summary>
        /// <param name="objDeviceInfo">Device information</param>
        public void AddUpdateDeviceInfo(IGXDeviceInfo objDeviceInfo)
        {
            // Devices accumulate in arrival order. Adding the same one twice keeps both entries.
            m_listUpdateDeviceInfo.Add(objDeviceInfo);
        }
        #endregion
        #region private Member

        private IGXInterfaceInfo m_objInterfaceInfo = null;
        private CGXFeatureControl m_featureControl = null;
        private IntPtr m_pHandle = IntPtr.Zero;
        private List<IGXDeviceInfo> m_listUpdateDeviceInfo = new List<IGXDeviceInfo>();
        #endregion
    }
}
