using System;

namespace GxIAPINET
{
    /// <summary>
    /// The exception every failure of the library throws: the status code (a GX_STATUS_LIST
    /// value, or -1 for an image-processing error) and the library's own message.
    /// </summary>
    public class CGalaxyException : Exception
    {
        private int m_nErrorCode = 0;

        public CGalaxyException(int nErrorCode, string strMessage)
            : base(strMessage)
        {
            m_nErrorCode = nErrorCode;
        }

        /// <summary>
        /// The status code of the failure.
        /// </summary>
        public int GetErrorCode()
        {
            return m_nErrorCode;
        }
    }
}
