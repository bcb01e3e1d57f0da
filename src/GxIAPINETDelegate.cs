using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// The native capture callback: the library passes the frame it has just filled.
    /// </summary>
    internal delegate void GXCaptureCallBack(ref GX_FRAME_CALLBACK_PARAM pFrameData);

    /// <summary>
    /// The native feature callback: the name of the feature that changed and the user parameter
    /// given at registration.
    /// </summary>
    internal delegate void GXFeatureCallBackByString(string strFeatureName, IntPtr pUserParam);

    /// <summary>
    /// The native device notices, each with the user parameter given at registration.
    /// </summary>
    internal delegate void GXDeviceOfflineCallBack(IntPtr pUserParam);
    internal delegate void GXDeviceReconnectCallBack(IntPtr pUserParam);
    internal delegate void GXDeviceDisconnectCallBack(IntPtr pUserParam);

    /// <summary>
    /// A caller's capture callback: its own user parameter and the frame. The frame object is
    /// reused for the next frame, so copy what you need before returning.
    /// </summary>
    public delegate void CaptureDelegate(object objUserParam, IFrameData objIFrameData);

    /// <summary>
    /// A caller's feature callback: its own user parameter and the name of the feature that changed.
    /// </summary>
    public delegate void FeatureDelegate(object objUserParam, string strFeatureName);

    /// <summary>
    /// A caller's device notice (offline, reconnect or disconnect): its own user parameter.
    /// </summary>
    public delegate void DeviceOfflineDelegate(object objUserParam);
}
