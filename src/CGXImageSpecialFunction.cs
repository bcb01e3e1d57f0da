using System;

namespace GxIAPINET
{
    /// <summary>
    /// These LUT helpers call the same library functions as CGXImageProcess, without needing a
    /// processor instance or a convert handle.
    /// </summary>
    class CGXImageSpecialFunction : IGXImageSpecialFunction
    {
        #region 构造与析构函数

        /// <summary>
        /// Constructor
        /// </summary>
        public CGXImageSpecialFunction()
        {
        }
        #endregion

        #region public function

        /// <summary>
        /// Calculate Lut
        /// </summary>
        /// <param name="nContrastParam">Contrast Factor</param>
        /// <param name="dGamma">Gamma Factor</param>
        /// <param name="nLightness">Lightness factor</param>
        /// <param name="pLut">Buffer</param>
        /// <param name="pnLutLength">Lut Length</param>
        public override void CalculaLut(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref int pnLutLength)
        {
            // The length is passed in and out. In, it is the capacity of pLut; out, it is the
            // length the library reports.
            UInt32 temp = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCameraLutBuffer(nContrastParam, dGamma, nLightness,
                                                                           pLut, ref temp), "DxCalcCameraLutBuffer");
            pnLutLength = (Int32)temp;
        }

        /// <summary>
        /// Loading Contrast Lut file
        /// </summary>
        /// <param name="strLutFilePath">Lut file path</param>
        /// <param name="pLut">Buffer</param>
        /// <param name="pnLutLength">Lut Length</param>
        public override void ReadLutFile(string strLutFilePath, IntPtr pLut, ref int pnLutLength)
        {
            // The length is passed in and out. In, it is the capacity of pLut; out, it is the
            // length the library reports.
            UInt32 temp = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxReadLutFile(strLutFilePath, pLut, ref temp), "DxReadLutFile");
            pnLutLength = (Int32)temp;
        }
        #endregion

    }
}
