namespace GxIAPINET
{
    /// <summary>
    /// What RegisterDeviceOfflineCallback returns; hand it back to UnregisterDeviceOfflineCallback.
    /// </summary>
    public abstract class GX_DEVICE_OFFLINE_CALLBACK_HANDLE
    {
    }
}
