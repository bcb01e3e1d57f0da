using System;

namespace GxIAPINET
{
    /// <summary>
    /// Image processing of images in the caller's buffers: quality improvement by a config, static
    /// defect correction and camera LUTs.
    /// </summary>
    public abstract class IGXImageProcess
    {
        public abstract void CalculaLut(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref int pnLutLength);
        public abstract void ReadLutFile(string strLutFilePath, IntPtr pLut, ref int pnLutLength);
        public abstract void StaticDefectCorrection(IntPtr pInputBuffer, IntPtr pOutputBuffer, GX_STATIC_DEFECT_CORRECTION stGxDefectCorrection, IntPtr pDefectPosBuffer, UInt32 nDefectPosBufferSize);
        public abstract void ImageImprovment(ref GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg);
        public abstract void ImageImprovment(IBaseData objFrameData, IntPtr pOutputBuf, IImageProcessConfig objCfg);
    }
}
