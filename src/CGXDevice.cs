/*
 * Every public method except UnregisterDeviceOfflineCallback begins with __CheckHandle, which
 * requires an initialised library and a non-zero handle, so any call after Close throws
 * GX_STATUS_INVALID_CALL. The remote feature control is built once in the constructor and the
 * local one on first request, and both are returned as the same object each time. The native
 * notice delegates are kept in fields because a delegate handed to native code must remain
 * reachable from managed code while the library can still call it. Close sets the handle to zero
 * and removes the device from the factory singleton.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GxIAPINET
{
    /// <summary>
    /// An open camera. It owns the streams it opened and the native delegates of its notices,
    /// which stay referenced while they are registered. Close closes the streams and the camera
    /// and always takes the device out of the factory.
    /// </summary>
    class CGXDevice : IGXDevice
    {
        /// <summary>
        /// Zero marks the device as closed. Close sets it in its finally block, and __CheckHandle
        /// rejects it.
        /// </summary>
        private IntPtr m_hDevice = IntPtr.Zero;
        private CGXInterface m_objInterface = null;
        private IGXDeviceInfo m_objDeviceInfo = null;
        private CGXFeatureControl m_objRemoteFeatureControl = null;
        /// <summary>
        /// Null until the first GetFeatureControl call succeeds.
        /// </summary>
        private CGXFeatureControl m_objLocalFeatureControl = null;
        /// <summary>
        /// Holds every stream OpenStream returned, including ones the caller has already closed,
        /// until Close clears the list.
        /// </summary>
        private List<CGXStream> m_listStream = new List<CGXStream>();

        /// <summary>
        /// The native delegate of each offline registration, by the handle the library gave it;
        /// each carries the caller's own delegate and user parameter.
        /// </summary>
        private Dictionary<IntPtr, GXDeviceOfflineCallBack> m_dictOfflineCallBack = new Dictionary<IntPtr, GXDeviceOfflineCallBack>();
        /// <summary>
        /// Only one reconnect and one disconnect registration is held at a time; registering again
        /// overwrites the reference.
        /// </summary>
        private GXDeviceReconnectCallBack m_nativeReconnectCallBack = null;
        private GXDeviceDisconnectCallBack m_nativeDisconnectCallBack = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hDevice">The camera's handle</param>
        /// <param name="objInterface">The interface it was found on, or null</param>
        /// <param name="objDeviceInfo">Its info</param>
        public CGXDevice(IntPtr hDevice, CGXInterface objInterface, IGXDeviceInfo objDeviceInfo)
        {
            m_hDevice = hDevice;
            m_objInterface = objInterface;
            m_objDeviceInfo = objDeviceInfo;
            // The remote control wraps the device handle itself.
            m_objRemoteFeatureControl = new CGXFeatureControl(hDevice);
        }

        public override IGXDeviceInfo GetDeviceInfo()
        {
            __CheckHandle();
            return m_objDeviceInfo;
        }

        public override IGXFeatureControl GetRemoteFeatureControl()
        {
            __CheckHandle();
            return m_objRemoteFeatureControl;
        }

        public override IGXFeatureControl GetFeatureControl()
        {
            __CheckHandle();
            // The local device port is asked for once and kept.
            if (m_objLocalFeatureControl == null)
            {
                IntPtr hLocalDevice = IntPtr.Zero;
                // If this call throws, the field stays null and the next call asks the library
                // again.
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetLocalDeviceHandleFromDev(m_hDevice, ref hLocalDevice));
                m_objLocalFeatureControl = new CGXFeatureControl(hLocalDevice);
            }
            return m_objLocalFeatureControl;
        }

        public override UInt32 GetStreamCount()
        {
            __CheckHandle();
            UInt32 nStreamNum = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetDataStreamNumFromDev(m_hDevice, ref nStreamNum));
            return nStreamNum;
        }

        public override IGXStream OpenStream(UInt32 nStreamID)
        {
            __CheckHandle();
            CGXStream objStream = new CGXStream();
            // The stream is added to the list only after Open succeeds, so a failed open leaves
            // nothing to close later.
            objStream.Open(m_hDevice, nStreamID);
            m_listStream.Add(objStream);
            return objStream;
        }

        public override void GetPersistentIpAddress(ref string strIP, ref string strSubnetMask, ref string strDefaultGateway)
        {
            __CheckHandle();
            // The library writes into the three string buffers, each no longer than its length.
            UInt32 nIPLength = 64;
            // The three lengths are passed by ref, so the library can write back lengths that
            // differ from the 64 allocated here.
            UInt32 nSubnetMaskLength = 64;
            UInt32 nDefaultGatewayLength = 64;
            StringBuilder sbIP = new StringBuilder((int)nIPLength);
            StringBuilder sbSubnetMask = new StringBuilder((int)nSubnetMaskLength);
            StringBuilder sbDefaultGateway = new StringBuilder((int)nDefaultGatewayLength);
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetDevicePersistentIpAddress(m_hDevice, sbIP, ref nIPLength,
                sbSubnetMask, ref nSubnetMaskLength, sbDefaultGateway, ref nDefaultGatewayLength));
            strIP = sbIP.ToString();
            strSubnetMask = sbSubnetMask.ToString();
            strDefaultGateway = sbDefaultGateway.ToString();
        }

        public override void SetPersistentIpAddress(string strIP, string strSubnetMask, string strDefaultGateway)
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetDevicePersistentIpAddress(m_hDevice, strIP, strSubnetMask, strDefaultGateway));
        }

        public override GX_DEVICE_OFFLINE_CALLBACK_HANDLE RegisterDeviceOfflineCallback(object objUserParam, DeviceOfflineDelegate delDeviceOffline)
        {
            __CheckHandle();
            // The lambda ignores the native user parameter, which is registered as IntPtr.Zero,
            // and captures the caller's object instead.
            GXDeviceOfflineCallBack nativeCallBack = new GXDeviceOfflineCallBack(pUserParam => __Notify(delDeviceOffline, objUserParam));
            IntPtr hCallback = IntPtr.Zero;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXRegisterDeviceOfflineCallback(m_hDevice, IntPtr.Zero, nativeCallBack, ref hCallback));
            // Keyed by the handle the library returned, so each registration gets its own entry.
            m_dictOfflineCallBack[hCallback] = nativeCallBack;
            return new CGX_DEVICE_OFFLINE_CALLBACK_HANDLE(hCallback);
        }

        public override void UnregisterDeviceOfflineCallback(GX_DEVICE_OFFLINE_CALLBACK_HANDLE hCallback)
        {
            // The null check runs before __CheckHandle, so a null handle reports an invalid
            // parameter even on a closed device.
            if (hCallback == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_DEVICE_OFFLINE_CALLBACK_HANDLE object is null");
            }
            __CheckHandle();
            // The cast succeeds only for handles of type CGX_DEVICE_OFFLINE_CALLBACK_HANDLE, as
            // RegisterDeviceOfflineCallback returns; any other subclass throws
            // InvalidCastException.
            CGX_DEVICE_OFFLINE_CALLBACK_HANDLE cHandle = (CGX_DEVICE_OFFLINE_CALLBACK_HANDLE)hCallback;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterDeviceOfflineCallback(m_hDevice, cHandle.GetHandle()));
            // The entry is removed only after the library accepts the unregistration; if that call
            // throws, the delegate stays referenced.
            m_dictOfflineCallBack.Remove(cHandle.GetHandle());
        }

        public override void RegisterDeviceReconnectCallback(object objUserParam, DeviceOfflineDelegate delDeviceReconnect)
        {
            __CheckHandle();
            // Reconnect uses the same DeviceOfflineDelegate type as offline notices.
            GXDeviceReconnectCallBack nativeCallBack = new GXDeviceReconnectCallBack(pUserParam => __Notify(delDeviceReconnect, objUserParam));
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXRegisterDeviceReconnectCallback(m_hDevice, IntPtr.Zero, nativeCallBack));
            // Stored only after the library accepts the registration.
            m_nativeReconnectCallBack = nativeCallBack;
        }

        public override void UnregisterDeviceReconnectCallback()
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterDeviceReconnectCallback(m_hDevice));
            // Cleared only after the library accepts the unregistration.
            m_nativeReconnectCallBack = null;
        }

        public override void RegisterDeviceDisconnectCallback(object objUserParam, DeviceOfflineDelegate delDeviceDisconnect)
        {
            __CheckHandle();
            GXDeviceDisconnectCallBack nativeCallBack = new GXDeviceDisconnectCallBack(pUserParam => __Notify(delDeviceDisconnect, objUserParam));
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXRegisterDeviceDisconnectCallback(m_hDevice, IntPtr.Zero, nativeCallBack));
            // Stored only after the library accepts the registration.
            m_nativeDisconnectCallBack = nativeCallBack;
        }

        public override void UnregisterDeviceDisconnectCallback()
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterDeviceDisconnectCallback(m_hDevice));
            // Cleared only after the library accepts the unregistration.
            m_nativeDisconnectCallBack = null;
        }

        public override void ExportConfigFile(string strFilePath)
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXExportConfigFile(m_hDevice, strFilePath));
        }

        public override void ImportConfigFile(string strFilePath, bool bVerify)
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXImportConfigFile(m_hDevice, strFilePath, bVerify));
        }

        public override void ExportConfigFileW(string strFilePath)
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXExportConfigFileW(m_hDevice, strFilePath));
        }

        public override void ImportConfigFileW(string strFilePath, bool bVerify)
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXImportConfigFileW(m_hDevice, strFilePath, bVerify));
        }

        public override void FlushEvent()
        {
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFlushEvent(m_hDevice));
        }

        public override UInt32 GetEventNumInQueue()
        {
            __CheckHandle();
            UInt32 nEventNum = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEventNumInQueue(m_hDevice, ref nEventNum));
            return nEventNum;
        }

        public override IImageProcessConfig CreateImageProcessConfig()
        {
            __CheckHandle();
            // A colour camera reports its colour correction; a camera without one gets 0, no
            // correction.
            Int64 nColorCorrectionParam = 0;
            // Both checks come before the read, so a camera without a readable
            // ColorCorrectionParam yields 0 instead of an exception.
            if (m_objRemoteFeatureControl.IsImplemented("ColorCorrectionParam")
                && m_objRemoteFeatureControl.IsReadable("ColorCorrectionParam"))
            {
                nColorCorrectionParam = m_objRemoteFeatureControl.GetIntFeature("ColorCorrectionParam").GetValue();
            }
            return new CImageProcessConfig(nColorCorrectionParam);
        }

        public override void Close()
        {
            // A device that is already closed throws here, before the try, so the finally does not
            // run a second time.
            __CheckHandle();
            try
            {
                // If one stream's Close throws, the remaining streams and GXCloseDevice are
                // skipped and the list is not cleared, but the finally block still runs.
                foreach (CGXStream objStream in m_listStream)
                {
                    // Streams the caller already closed are skipped.
                    if (!objStream.IsClosed())
                    {
                        objStream.Close();
                    }
                }
                m_listStream.Clear();
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXCloseDevice(m_hDevice));
            }
            finally
            {
                // The device leaves the factory even when a close fails, so Uninit's close loop
                // always ends.
                m_hDevice = IntPtr.Zero;
                // Removal happens even when GXCloseDevice fails.
                CGXFactory.GetInstance().RemoveDevice(this);
            }
        }

        /// <summary>
        /// Runs a caller's notice, if one is registered, with its user parameter.
        /// </summary>
        private static void __Notify(DeviceOfflineDelegate delNotify, object objUserParam)
        {
            // A null delegate was accepted at registration, so the notice then does nothing.
            if (delNotify != null)
            {
                delNotify(objUserParam);
            }
        }

        private void __CheckHandle()
        {
            // The initialisation check comes first, so an uninitialised library is reported before
            // a closed device.
            ErrorHelper.CheckInit();
            if (m_hDevice == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "The device is closed");
            }
        }
    }
}
