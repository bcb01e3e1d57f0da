using System;

namespace GxIAPINET
{
    /// <summary>
    /// Memory and address helpers shared by the managed classes.
    /// </summary>
    internal class UtilsHelper
    {
        /// <summary>
        /// Copies as many bytes as both buffers hold: the smaller of the two sizes.
        /// </summary>
        public static unsafe void Memcpy(IntPtr pSrc, long nSrcSize, IntPtr pDst, long nDstSize)
        {
            long nCopySize = Math.Min(nSrcSize, nDstSize);
            if (nCopySize <= 0 || pSrc == IntPtr.Zero || pDst == IntPtr.Zero)
            {
                return;
            }
            Buffer.MemoryCopy((void*)pSrc, (void*)pDst, nDstSize, nCopySize);
        }

        /// <summary>
        /// An IPv4 address, most significant byte first: 0x7F00010A gives "127.0.1.10".
        /// </summary>
        public static string UInt32ToIPString(UInt32 nIP)
        {
            return string.Format("{0}.{1}.{2}.{3}", (nIP >> 24) & 0xFF, (nIP >> 16) & 0xFF, (nIP >> 8) & 0xFF, nIP & 0xFF);
        }

        /// <summary>
        /// A MAC address in its low 48 bits, most significant byte first: 0x00AB0000010A gives
        /// "00-AB-00-00-01-0A".
        /// </summary>
        public static string UInt64ToMacString(UInt64 nMac)
        {
            string[] arrBytes = new string[6];
            for (int i = 0; i < 6; i++)
            {
                arrBytes[i] = ((nMac >> (8 * (5 - i))) & 0xFF).ToString("X2");
            }
            return string.Join("-", arrBytes);
        }
    }
}
