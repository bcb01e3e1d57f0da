using System;

namespace GxIAPINET
{
    /// <summary>
    /// Image data that a format converter or an image processor can read: the pixels, their size
    /// and their format.
    /// </summary>
    public abstract class IBaseData
    {
        public abstract IntPtr GetBuffer();
        public abstract ulong GetWidth();
        public abstract ulong GetHeight();
        public abstract GX_PIXEL_FORMAT_ENTRY GetPixelFormat();
    }
}
