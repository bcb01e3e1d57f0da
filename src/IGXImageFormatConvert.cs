/*
 * Declares a converter whose settings are state set before use: destination format, Bayer
 * interpolation, alpha, valid bits, 3D calibration and Y step. A caller asks
 * GetBufferSizeForConversion for the destination size and allocates that many bytes. It then
 * passes the buffer and its size to Convert.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// A pixel-format converter: its destination format and settings, the buffer size a
    /// conversion needs, and the conversion itself.
    /// </summary>
    public abstract class IGXImageFormatConvert
    {
        public abstract void SetDstFormat(GX_PIXEL_FORMAT_ENTRY emPixelFormat);
        public abstract GX_PIXEL_FORMAT_ENTRY GetDstFormat();
        public abstract void SetInterpolationType(GX_BAYER_CONVERT_TYPE_LIST emInterpolationType);
        public abstract GX_BAYER_CONVERT_TYPE_LIST GetInterpolationType();
        public abstract void SetAlphaValue(UInt64 ui64AlphaValue);
        public abstract UInt64 GetAlphaValue();
        /// <summary>
        /// Takes only the source, so the size follows from the settings already made on this
        /// converter.
        /// </summary>
        public abstract UInt64 GetBufferSizeForConversion(IBaseData objSrcImageData);
        public abstract UInt64 GetBufferSizeForConversion(UInt64 ui64SrcWidth, UInt64 ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat);
        /// <summary>
        /// Each overload has a twin that takes a raw buffer with width, height and format in place
        /// of IBaseData.
        /// </summary>
        public abstract void Convert(IBaseData objSrcImageData, IntPtr pDstBuffer, UInt64 nDstBufferSize, bool bFlip);
        public abstract void Convert(IntPtr pSrcBuffer, UInt64 ui64SrcWidth, UInt64 ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat, IntPtr pDstBuffer, UInt64 nDstBufferSize, bool bFlip);
        public abstract void Set3DCalibParam(IntPtr pCalibParamBuffer, int nBufferSize);
        public abstract IntPtr Get3DCalibParam();
        public abstract void SetYStep(double dY);
        public abstract double GetYStep();
        public abstract void SetValidBits(GX_VALID_BIT_LIST emValidBits);
        public abstract GX_VALID_BIT_LIST GetValidBits();
    }
}
