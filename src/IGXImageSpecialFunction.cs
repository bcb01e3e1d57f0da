using System;

namespace GxIAPINET
{
    /// <summary>
    /// Lookup-table helpers for a camera's LUT.
    /// </summary>
    public abstract class IGXImageSpecialFunction
    {
        public abstract void CalculaLut(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref int pnLutLength);
        public abstract void ReadLutFile(string strLutFilePath, IntPtr pLut, ref int pnLutLength);
    }
}
