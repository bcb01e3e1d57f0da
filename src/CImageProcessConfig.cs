using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// The settings of ImageProcess and ImageImprovment, with the native tables they need: the
    /// contrast and gamma LUTs (kept current as contrast and gamma change), and the LUT and colour
    /// matrix that GetMonoImgProcess and GetColorImgProcess point to. The config owns all of
    /// them; GetMutex guards their use.
    /// </summary>
    class CImageProcessConfig : IImageProcessConfig
    {
        /// <summary>
        /// Bytes of the 3x3 colour matrix, here and in CFrameData.
        /// </summary>
        public const int CC_BUFFER_LENGTH = 18;

        private Int64 m_nColorCorrectionParam = 0;
        private GX_VALID_BIT_LIST m_emValidBit = GX_VALID_BIT_LIST.GX_BIT_0_7;
        private GX_BAYER_CONVERT_TYPE_LIST m_emConvertType = GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR;
        private bool m_bFlip = false;
        private bool m_bDefectivePixelCorrect = false;
        private bool m_bDenoise = false;
        private bool m_bSharpen = false;
        private double m_dSharpenParam = 0.1;
        private bool m_bColorCorrection = true;
        private Int32 m_nContrastParam = 0;
        private double m_dGammaParam = 1.0;
        private Int32 m_nLightnessParam = 0;
        private Int32 m_nSaturationParam = 64;
        private bool m_bAccelerate = false;
        private bool m_bUserSetCCParam = false;
        private COLOR_TRANSFORM_FACTOR m_stUserCCParam;

        private IntPtr m_pContrastLut = IntPtr.Zero;
        private IntPtr m_pGammaLut = IntPtr.Zero;
        private IntPtr m_pProLut = IntPtr.Zero;
        private UInt16 m_nLutLength = 0;
        private IntPtr m_parrCC = IntPtr.Zero;
        private object m_objMutex = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nColorCorrectionParam">The camera's colour correction, 0 for none</param>
        public CImageProcessConfig(Int64 nColorCorrectionParam)
        {
            m_nColorCorrectionParam = nColorCorrectionParam;
            __UpdateContrastLut(m_nContrastParam);
            __UpdateGammaLut(m_dGammaParam);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CImageProcessConfig()
        {
            __Free(ref m_pContrastLut);
            __Free(ref m_pGammaLut);
            __Free(ref m_pProLut);
            __Free(ref m_parrCC);
        }

        public override void SetValidBit(GX_VALID_BIT_LIST emValidBits) { m_emValidBit = emValidBits; }
        public override GX_VALID_BIT_LIST GetValidBit() { return m_emValidBit; }
        public override void SetConvertType(GX_BAYER_CONVERT_TYPE_LIST emConvertType) { m_emConvertType = emConvertType; }
        public override GX_BAYER_CONVERT_TYPE_LIST GetConvertType() { return m_emConvertType; }
        public override void EnableConvertFlip(bool bFlip) { m_bFlip = bFlip; }
        public override bool IsConvertFlip() { return m_bFlip; }
        public override void EnableDefectivePixelCorrect(bool bEnable) { m_bDefectivePixelCorrect = bEnable; }
        public override bool IsDefectivePixelCorrect() { return m_bDefectivePixelCorrect; }
        public override void EnableDenoise(bool bEnable) { m_bDenoise = bEnable; }
        public override bool IsDenoise() { return m_bDenoise; }
        public override void EnableSharpen(bool bEnable) { m_bSharpen = bEnable; }
        public override bool IsSharpen() { return m_bSharpen; }
        public override void SetSharpenParam(double dSharpenParam) { m_dSharpenParam = dSharpenParam; }
        public override double GetSharpenParam() { return m_dSharpenParam; }
        public override void EnableColorCorrection(bool bEnable) { m_bColorCorrection = bEnable; }
        public override bool IsColorCorrection() { return m_bColorCorrection; }
        public override Int32 GetContrastParam() { return m_nContrastParam; }
        public override double GetGammaParam() { return m_dGammaParam; }
        public override void SetLightnessParam(Int32 nLightnessParam) { m_nLightnessParam = nLightnessParam; }
        public override Int32 GetLightnessParam() { return m_nLightnessParam; }
        public override void SetSaturationParam(Int32 nSaturationParam) { m_nSaturationParam = nSaturationParam; }
        public override Int32 GetSaturationParam() { return m_nSaturationParam; }
        public override void EnableAccelerate(bool bAccelerate) { m_bAccelerate = bAccelerate; }
        public override bool IsAccelerate() { return m_bAccelerate; }
        public override COLOR_TRANSFORM_FACTOR GetUserCCParam() { return m_stUserCCParam; }
        public override bool IsUserSetCCParam() { return m_bUserSetCCParam; }

        /// <summary>
        /// The camera's colour correction while colour correction is on, else 0 (none).
        /// </summary>
        public override Int64 GetColorCorrectionParam()
        {
            return m_bColorCorrection ? m_nColorCorrectionParam : 0;
        }

        /// <summary>
        /// Sets the contrast; the library rejects a value outside its range and the old value
        /// stays.
        /// </summary>
        public override void SetContrastParam(Int32 nContrastParam)
        {
            __UpdateContrastLut(nContrastParam);
            m_nContrastParam = nContrastParam;
        }

        /// <summary>
        /// Sets the gamma; the library rejects a value outside its range and the old value stays.
        /// </summary>
        public override void SetGammaParam(double dGammaParam)
        {
            __UpdateGammaLut(dGammaParam);
            m_dGammaParam = dGammaParam;
        }

        /// <summary>
        /// Sets a colour matrix of the caller's, used instead of the camera's.
        /// </summary>
        public override void SetUserCCParam(COLOR_TRANSFORM_FACTOR stUserCCParam)
        {
            m_stUserCCParam = stUserCCParam;
            m_bUserSetCCParam = true;
        }

        public IntPtr GetContrastLut() { return m_pContrastLut; }
        public IntPtr GetGammaLut() { return m_pGammaLut; }
        public object GetMutex() { return m_objMutex; }

        /// <summary>
        /// A copy with the same settings and its own tables.
        /// </summary>
        public CImageProcessConfig Clone()
        {
            CImageProcessConfig objClone = new CImageProcessConfig(m_nColorCorrectionParam);
            objClone.SetValidBit(m_emValidBit);
            objClone.SetConvertType(m_emConvertType);
            objClone.EnableConvertFlip(m_bFlip);
            objClone.EnableDefectivePixelCorrect(m_bDefectivePixelCorrect);
            objClone.EnableDenoise(m_bDenoise);
            objClone.EnableSharpen(m_bSharpen);
            objClone.SetSharpenParam(m_dSharpenParam);
            objClone.EnableColorCorrection(m_bColorCorrection);
            objClone.SetContrastParam(m_nContrastParam);
            objClone.SetGammaParam(m_dGammaParam);
            objClone.SetLightnessParam(m_nLightnessParam);
            objClone.SetSaturationParam(m_nSaturationParam);
            objClone.EnableAccelerate(m_bAccelerate);
            objClone.m_stUserCCParam = m_stUserCCParam;
            objClone.m_bUserSetCCParam = m_bUserSetCCParam;
            return objClone;
        }

        /// <summary>
        /// The settings of DxMono8ImgProcess, pointing to this config's LUT.
        /// </summary>
        public MONO_IMG_PROCESS GetMonoImgProcess()
        {
            __UpdateLut();
            MONO_IMG_PROCESS stMonoImgProcess = new MONO_IMG_PROCESS();
            stMonoImgProcess.bAccelerate = Convert.ToByte(m_bAccelerate);
            stMonoImgProcess.bDefectivePixelCorrect = Convert.ToByte(m_bDefectivePixelCorrect);
            stMonoImgProcess.bSharpness = Convert.ToByte(m_bSharpen);
            stMonoImgProcess.fSharpFactor = (float)m_dSharpenParam;
            stMonoImgProcess.pProLut = m_pProLut;
            stMonoImgProcess.nLutLength = m_nLutLength;
            return stMonoImgProcess;
        }

        /// <summary>
        /// The settings of DxRaw8ImgProcess for a Bayer layout, pointing to this config's LUT and
        /// colour matrix.
        /// </summary>
        public COLOR_IMG_PROCESS GetColorImgProcess(GX_PIXEL_COLOR_FILTER emLayOut)
        {
            __UpdateLut();
            __UpdateCCParam();
            COLOR_IMG_PROCESS stColorImgProcess = new COLOR_IMG_PROCESS();
            stColorImgProcess.bAccelerate = Convert.ToByte(m_bAccelerate);
            stColorImgProcess.bDefectivePixelCorrect = Convert.ToByte(m_bDefectivePixelCorrect);
            stColorImgProcess.bDenoise = Convert.ToByte(m_bDenoise);
            stColorImgProcess.bFlip = Convert.ToByte(m_bFlip);
            stColorImgProcess.bSharpness = Convert.ToByte(m_bSharpen);
            stColorImgProcess.cvType = m_emConvertType;
            stColorImgProcess.emLayOut = emLayOut;
            stColorImgProcess.fSharpFactor = (float)m_dSharpenParam;
            stColorImgProcess.parrCC = m_parrCC;
            stColorImgProcess.nCCBufLength = CC_BUFFER_LENGTH;
            stColorImgProcess.pProLut = m_pProLut;
            stColorImgProcess.nLutLength = m_nLutLength;
            return stColorImgProcess;
        }

        private void __UpdateContrastLut(Int32 nContrastParam)
        {
            Int32 nLength = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetContrastLut(nContrastParam, IntPtr.Zero, ref nLength), "DxGetContrastLut");
            IntPtr pLut = Marshal.AllocHGlobal(nLength);
            int nRet = DxImageProc.DxGetContrastLut(nContrastParam, pLut, ref nLength);
            __Replace(ref m_pContrastLut, pLut, nRet, "DxGetContrastLut");
        }

        private void __UpdateGammaLut(double dGammaParam)
        {
            Int32 nLength = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetGammatLut(dGammaParam, IntPtr.Zero, ref nLength), "DxGetGammatLut");
            IntPtr pLut = Marshal.AllocHGlobal(nLength);
            int nRet = DxImageProc.DxGetGammatLut(dGammaParam, pLut, ref nLength);
            __Replace(ref m_pGammaLut, pLut, nRet, "DxGetGammatLut");
        }

        /// <summary>
        /// The LUT of contrast, gamma and lightness; the first call only asks for its length.
        /// </summary>
        private void __UpdateLut()
        {
            UInt16 nLength = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetLut(m_nContrastParam, m_dGammaParam, m_nLightnessParam, IntPtr.Zero, ref nLength), "DxGetLut");
            IntPtr pLut = Marshal.AllocHGlobal(nLength);
            int nRet = DxImageProc.DxGetLut(m_nContrastParam, m_dGammaParam, m_nLightnessParam, pLut, ref nLength);
            __Replace(ref m_pProLut, pLut, nRet, "DxGetLut");
            m_nLutLength = nLength;
        }

        /// <summary>
        /// The colour matrix from the user's matrix when one is set, else from the camera's
        /// colour correction, with the saturation.
        /// </summary>
        private void __UpdateCCParam()
        {
            IntPtr parrCC = Marshal.AllocHGlobal(CC_BUFFER_LENGTH);
            int nRet = 0;
            string strFuncName = "DxCalcCCParam";
            if (m_bUserSetCCParam)
            {
                COLOR_TRANSFORM_FACTOR stUserCCParam = m_stUserCCParam;
                nRet = DxImageProc.DxCalcUserSetCCParam(ref stUserCCParam, (Int16)m_nSaturationParam, parrCC, CC_BUFFER_LENGTH);
                strFuncName = "DxCalcUserSetCCParam";
            }
            else
            {
                nRet = DxImageProc.DxCalcCCParam(GetColorCorrectionParam(), (Int16)m_nSaturationParam, parrCC, CC_BUFFER_LENGTH);
            }
            __Replace(ref m_parrCC, parrCC, nRet, strFuncName);
        }

        /// <summary>
        /// Keeps a newly filled table in place of the old one, or frees it and throws when the
        /// library failed, leaving the old one.
        /// </summary>
        private static void __Replace(ref IntPtr pOld, IntPtr pNew, int nRet, string strFuncName)
        {
            if (nRet != GxErrorDefinition.DX_OK)
            {
                Marshal.FreeHGlobal(pNew);
                ErrorHelper.CheckDxErrorCode(nRet, strFuncName);
            }
            __Free(ref pOld);
            pOld = pNew;
        }

        private static void __Free(ref IntPtr pBuffer)
        {
            if (pBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pBuffer);
                pBuffer = IntPtr.Zero;
            }
        }
    }
}
