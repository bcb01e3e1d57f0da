/*
 * Wraps an image from GetImage by copying its record into a CFrameData, which then answers every
 * getter and conversion. The pixel pointer is shared between this object and that frame data, but
 * only this class frees it. The finalizer releases the frame data first, then the pixels.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// An image taken with GetImage. It owns the buffer the stream allocated for it and frees it
    /// once; its getters and conversions are those of a CFrameData set to the same pixels.
    /// </summary>
    class CImageData : IImageData
    {
        /// <summary>
        /// Kept apart from the frame data because only this class frees it; it is zeroed after
        /// freeing so the finalizer never frees it twice.
        /// </summary>
        private IntPtr m_pImgBuf = IntPtr.Zero;
        /// <summary>
        /// Created as a field initializer, so it exists before the constructor body runs and can
        /// take the copied record.
        /// </summary>
        private CFrameData m_objFrameData = new CFrameData();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stFrameData">The image GXGetImage filled</param>
        public CImageData(GX_FRAME_DATA stFrameData)
        {
            // The finalizer releases this pointer with Marshal.FreeHGlobal, so it must be one that
            // call can release.
            m_pImgBuf = stFrameData.pImgBuf;

            // The frame data is set from a callback record, so each field of the GetImage record
            // is copied across; nStatus goes into status, and pImgBuf is the same pointer, not a
            // copy of the pixels.
            GX_FRAME_CALLBACK_PARAM stFrame = new GX_FRAME_CALLBACK_PARAM();
            stFrame.status = stFrameData.nStatus;
            stFrame.pImgBuf = stFrameData.pImgBuf;
            stFrame.nImgSize = stFrameData.nImgSize;
            stFrame.nWidth = stFrameData.nWidth;
            stFrame.nHeight = stFrameData.nHeight;
            stFrame.nPixelFormat = stFrameData.nPixelFormat;
            stFrame.nFrameID = stFrameData.nFrameID;
            stFrame.nTimestamp = stFrameData.nTimestamp;
            stFrame.pUserParam = stFrameData.pUserParam;
            m_objFrameData.SetStFrameData(stFrame);
        }

        /// <summary>
        /// Destructor: the conversion buffers go first, then the image buffer.
        /// </summary>
        ~CImageData()
        {
            // Called before the pixels are freed, so the frame data stops using them first.
            m_objFrameData.Destroy();
            if (m_pImgBuf != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_pImgBuf);
                m_pImgBuf = IntPtr.Zero;
            }
        }

        public override IntPtr GetBuffer() { return m_objFrameData.GetBuffer(); }
        public override ulong GetWidth() { return m_objFrameData.GetWidth(); }
        public override ulong GetHeight() { return m_objFrameData.GetHeight(); }
        public override GX_PIXEL_FORMAT_ENTRY GetPixelFormat() { return m_objFrameData.GetPixelFormat(); }
        public override GX_FRAME_STATUS_LIST GetStatus() { return m_objFrameData.GetStatus(); }
        public override ulong GetPayloadSize() { return m_objFrameData.GetPayloadSize(); }
        public override ulong GetFrameID() { return m_objFrameData.GetFrameID(); }
        public override ulong GetTimeStamp() { return m_objFrameData.GetTimeStamp(); }
        public override IntPtr GetUserParam() { return m_objFrameData.GetUserParam(); }

        /// <summary>
        /// The returned pointer comes from m_objFrameData, whose buffers Destroy releases in the
        /// finalizer, so keep this object alive while the pointer is in use.
        /// </summary>
        public override IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            return m_objFrameData.ConvertToRaw8(emValidBits);
        }

        public override IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            return m_objFrameData.ConvertToRGB24(emValidBits, emConvertType, bFlip);
        }

        public override IntPtr ImageProcess(IImageProcessConfig objCfg)
        {
            return m_objFrameData.ImageProcess(objCfg);
        }
    }
}
