/*
 * Declares the operations on one opened camera: its info, two feature controls, streams,
 * persistent IP, config files, event queue, image-process configs and connection notices. Offline
 * callbacks are removed by the handle each registration returns. Reconnect and disconnect
 * callbacks are removed by calls that take no handle. In the tests, a reset leaves the camera
 * offline until Close is called on this object.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// An open camera: its info, its remote (camera) and local feature controls, its streams,
    /// its persistent IP, config files, events and connection notices. Close ends it.
    /// </summary>
    public abstract class IGXDevice
    {
        public abstract IGXDeviceInfo GetDeviceInfo();
        /// <summary>
        /// The remote control reaches camera features such as Width. The local control from
        /// GetFeatureControl holds values such as GevDeviceIPAddress and DeviceID, as the tests
        /// read them.
        /// </summary>
        public abstract IGXFeatureControl GetRemoteFeatureControl();
        public abstract IGXFeatureControl GetFeatureControl();
        public abstract UInt32 GetStreamCount();
        public abstract IGXStream OpenStream(UInt32 nStreamID);
        public abstract void GetPersistentIpAddress(ref string strIP, ref string strSubnetMask, ref string strDefaultGateway);
        public abstract void SetPersistentIpAddress(string strIP, string strSubnetMask, string strDefaultGateway);
        public abstract GX_DEVICE_OFFLINE_CALLBACK_HANDLE RegisterDeviceOfflineCallback(object objUserParam, DeviceOfflineDelegate delDeviceOffline);
        public abstract void UnregisterDeviceOfflineCallback(GX_DEVICE_OFFLINE_CALLBACK_HANDLE hCallback);
        public abstract void RegisterDeviceReconnectCallback(object objUserParam, DeviceOfflineDelegate delDeviceReconnect);
        public abstract void UnregisterDeviceReconnectCallback();
        public abstract void RegisterDeviceDisconnectCallback(object objUserParam, DeviceOfflineDelegate delDeviceDisconnect);
        public abstract void UnregisterDeviceDisconnectCallback();
        public abstract void ExportConfigFile(string strFilePath);
        public abstract void ImportConfigFile(string strFilePath, bool bVerify);
        public abstract void ExportConfigFileW(string strFilePath);
        public abstract void ImportConfigFileW(string strFilePath, bool bVerify);
        public abstract void FlushEvent();
        public abstract UInt32 GetEventNumInQueue();
        public abstract IImageProcessConfig CreateImageProcessConfig();
        public abstract void Close();
    }
}
