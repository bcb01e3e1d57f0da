using System;

namespace GxIAPINET
{
    /// <summary>
    /// An image taken with GetImage: it owns its pixels, and gives the same getters and
    /// conversions as a frame.
    /// </summary>
    public abstract class IImageData : IBaseData
    {
        public abstract GX_FRAME_STATUS_LIST GetStatus();
        public abstract ulong GetPayloadSize();
        public abstract ulong GetFrameID();
        public abstract ulong GetTimeStamp();
        public abstract IntPtr GetUserParam();
        public abstract IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits);
        public abstract IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip);
        public abstract IntPtr ImageProcess(IImageProcessConfig objCfg);
    }
}
