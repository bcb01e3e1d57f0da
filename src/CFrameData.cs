/*
 * Holds one captured camera frame and produces derived images from it on demand, each in unmanaged
 * memory that the class owns: an 8-bit raw or mono image, a 24-bit colour image, and an enhanced
 * image built from a processing config. Frame details arrive either from a stream callback through
 * SetStFrameData or from a dequeued buffer through SetDQBufFrameData, and each setter raises three
 * "new frame" flags. The public conversions run under one lock. Each one redoes its work when its
 * flag is up or when the requested parameters differ from the cached ones, and otherwise returns
 * the buffer it already filled. Output buffers are allocated on first use and reused for later
 * frames; Destroy frees them and resets the cached parameters, and the finalizer also releases the
 * native format-conversion handle created in the constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    class CFrameData : IFrameData
    {
        /// <summary>
        /// Marker cast into the valid-bit and interpolation enums to mean "nothing converted yet";
        /// the cached-parameter fields start at this value and Destroy puts them back to it.
        /// </summary>
        private const int GX_VALID_BIT_LIST_INIT = -1;
        /// <summary>
        /// Frame details that every getter and conversion reads: status, image pointer, size,
        /// width, height, pixel format, frame ID, timestamp and user parameter.
        /// </summary>
        private GX_FRAME_CALLBACK_PARAM m_pFrameData;    //原始数据
        /// <summary>
        /// Output of ConvertToRGB24: three bytes per pixel, allocated once when still zero and
        /// reused by later conversions.
        /// </summary>
        private IntPtr m_pConvertRGB24 = IntPtr.Zero;               //8/10/12/14/16位图转24Bit
        /// <summary>
        /// Scratch 8-bit image, one byte per pixel, filled by the 16-bit and packed reductions that
        /// come before demosaicing or enhancement; __ConvertPackedToRaw8 writes into it, so callers
        /// allocate it first.
        /// </summary>
        private IntPtr m_pConvertBit8Temp = IntPtr.Zero;            //(8/10/12/14/16)位图数据转8bit的临时数据
        /// <summary>
        /// Output of ConvertToRaw8, one byte per pixel.
        /// </summary>
        private IntPtr m_pProcessBit8 = IntPtr.Zero;                //处理后8Bit图像数据
        /// <summary>
        /// Output of ImageProcess for every pixel-format branch; the colour paths allocate
        /// width*height*3 bytes, the mono path width*height bytes, and whichever branch runs first
        /// sets the size.
        /// </summary>
        private IntPtr m_pProcessRGB24 = IntPtr.Zero;               //处理后RGB24的图像数据
        /// <summary>
        /// Colour-correction matrix of CImageProcessConfig.CC_BUFFER_LENGTH bytes, freed and
        /// rebuilt by __CalcCCParam on each colour processing run.
        /// </summary>
        private IntPtr m_parrCC = IntPtr.Zero;                      //彩色插值的颜色校正矩阵
        /// <summary>
        /// Enhancement lookup table from DxGetLut, freed and rebuilt by __GetLut on each colour or
        /// mono processing run.
        /// </summary>
        private IntPtr m_pProLut = IntPtr.Zero;                     //lut处理参数;
        /// <summary>
        /// Byte length of m_pProLut as reported by DxGetLut; it is copied into the native
        /// processing structs along with the pointer.
        /// </summary>
        private ushort m_nLutLength = 0;                            //lut长度
        /// <summary>
        /// Raised by both frame setters and lowered after the first ConvertToRaw8, so a new frame
        /// always gets converted at least once even if the valid bits match the last request.
        /// </summary>
        private bool m_bIsUpdateToRaw8 = false;                     //原始图像是否要转换为8Bit的标志位
        /// <summary>
        /// Same role as the raw-8 flag, for ConvertToRGB24.
        /// </summary>
        private bool m_bIsUpdateToRGB24 = false;                    //原始图像是否要转换为RGB24的标志位
        /// <summary>
        /// Serialises the public conversions and Destroy, since they share and free the same
        /// unmanaged buffers and cached parameters.
        /// </summary>
        private object m_objLocker = new object();                  //临界区锁
        /// <summary>
        /// Flip setting used by the last RGB24 conversion, compared with the next request.
        /// </summary>
        private bool m_bFlip24 = false;
        /// <summary>
        /// Snapshot of the last processing config, cloned on the first colour or mono processing
        /// call and updated after each run; __IsCfgParamSame compares new requests with it.
        /// </summary>
        private CImageProcessConfig m_imageProcessConfig = null;    //当前帧图像处理参数
        /// <summary>
        /// Raised by the frame setters and lowered after the first colour or mono processing of the
        /// frame.
        /// </summary>
        private bool m_bIsUpdateImgProcess = false;                 //图像是否要处理
        /// <summary>
        /// Native converter used by several paths; its output format, valid bits and interpolation
        /// are per-handle settings, so each path sets the ones it needs immediately before
        /// converting.
        /// </summary>
        private IntPtr m_hImgFormatConvert = IntPtr.Zero;           //格式转换句柄
        /// <summary>
        /// Valid-bit window of the last ConvertToRaw8 call.
        /// </summary>
        private GX_VALID_BIT_LIST m_emValidBits8 = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;                //当生成8位图时的有效位
        /// <summary>
        /// Valid-bit window of the last ConvertToRGB24 call.
        /// </summary>
        private GX_VALID_BIT_LIST m_emValidBits24 = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;               //当生成24位图时的有效位
        /// <summary>
        /// Interpolation type of the last ConvertToRGB24 call.
        /// </summary>
        private GX_BAYER_CONVERT_TYPE_LIST m_emConvertType24 = (GX_BAYER_CONVERT_TYPE_LIST)GX_VALID_BIT_LIST_INIT;               //当生成24位图时的插值算法
        /// <summary>
        /// Set only by SetDQBufFrameData and cleared by Destroy; frames from the callback path
        /// leave it zero.
        /// </summary>
        private IntPtr m_pFrameBuffer = IntPtr.Zero;                //当前帧buffer的地址
        /// <summary>
        /// Buffer identifier copied from the dequeued frame; Destroy resets it to zero.
        /// </summary>
        private ulong m_nBufId;                                     //当前帧buffer的标识符
        /// <summary>
        /// Horizontal offset copied from the dequeued frame.
        /// </summary>
        private uint m_nOffsetX;                                    //水平偏移量
        /// <summary>
        /// Vertical offset copied from the dequeued frame.
        /// </summary>
        private uint m_nOffsetY;                                    //垂直偏移量

        /// <summary>
        /// 构造函数
        /// </summary>
        public CFrameData()
        {
            // The converter handle must exist before any packed, RGB8 or YUV conversion; the
            // returned status is handed to ErrorHelper.CheckDxErrorCode.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CFrameData()
        {
            // Frees every output buffer first, then the converter handle. Destroy itself leaves
            // the handle alone, so the object can still convert after a Destroy call.
            Destroy();
            if (m_hImgFormatConvert != IntPtr.Zero)
            {
                DxImageProc.DxImageFormatConvertDestroy(m_hImgFormatConvert);
            }
        }

        /// <summary>
        /// 销毁内存
        /// </summary>
        public void Destroy()
        {
			// The buffer identity is cleared outside the lock, so it is dropped even while another
			// thread holds the lock for a conversion.
			m_nBufId = 0;
			m_pFrameBuffer = IntPtr.Zero;

            // Each buffer is freed and set back to zero, so the next conversion allocates again at
            // the size of the frame that is current then.
            lock (m_objLocker)
            {
                if (IntPtr.Zero != m_pConvertRGB24)
                {
                    Marshal.FreeHGlobal(m_pConvertRGB24);
                    m_pConvertRGB24 = IntPtr.Zero;
                }

                if (IntPtr.Zero != m_pConvertBit8Temp)
                {
                    Marshal.FreeHGlobal(m_pConvertBit8Temp);
                    m_pConvertBit8Temp = IntPtr.Zero;
                }

                if (IntPtr.Zero != m_pProcessBit8)
                {
                    Marshal.FreeHGlobal(m_pProcessBit8);
                    m_pProcessBit8 = IntPtr.Zero;
                }

                if (IntPtr.Zero != m_pProcessRGB24)
                {
                    Marshal.FreeHGlobal(m_pProcessRGB24);
                    m_pProcessRGB24 = IntPtr.Zero;
                }

                if (IntPtr.Zero != m_parrCC)
                {
                    Marshal.FreeHGlobal(m_parrCC);
                    m_parrCC = IntPtr.Zero;
                }

                if (IntPtr.Zero != m_pProLut)
                {
                    Marshal.FreeHGlobal(m_pProLut);
                    m_pProLut = IntPtr.Zero;
                }

                // Putting the cached parameters back to the marker makes a later request on the
                // same frame normally compare unequal, so the conversion runs again into a freshly
                // allocated buffer instead of handing back a freed pointer.
                m_emValidBits8 = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
                m_emValidBits24 = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
                m_emConvertType24 = (GX_BAYER_CONVERT_TYPE_LIST)GX_VALID_BIT_LIST_INIT;
                m_bFlip24 = false;
                // Likewise the next ImageProcess processes again and does not return a freed buffer.
                m_imageProcessConfig = null;
            }
        }

        #region public method

        /// <summary>
        /// 设置数据流回调帧信息
        /// </summary>
        /// <param name="pFrameData">CFrameData类对象指针</param>
        public void SetStFrameData(GX_FRAME_CALLBACK_PARAM pFrameData)
        {
            // The callback struct is copied whole. All three flags are raised so that each kind of
            // conversion redoes its work for this frame.
            m_pFrameData = pFrameData;
            m_bIsUpdateToRaw8 = true;
            m_bIsUpdateToRGB24 = true;
            m_bIsUpdateImgProcess = true;
        }

        /// <summary>
        /// 设置同步模式下的帧信息
        /// </summary>
        /// <param name="pFrameBuffer">帧buffer指针</param>
        /// <param name="pFrameData">帧信息</param>
        public void SetDQBufFrameData(IntPtr pFrameBuffer, GX_FRAME_BUFFER pFrameData)
        {
            // Each field is copied with a cast into the callback-shaped struct; the image pointer
            // goes through long into IntPtr, and size, width, height and format are narrowed to
            // int.
            m_pFrameData.status = pFrameData.nStatus;
            m_pFrameData.pImgBuf = new System.IntPtr((long)pFrameData.pImgBuf);
            m_pFrameData.nImgSize = (int)pFrameData.nImgSize;
            m_pFrameData.nWidth = (int)pFrameData.nWidth;
            m_pFrameData.nHeight = (int)pFrameData.nHeight;
            m_pFrameData.nPixelFormat = (int)pFrameData.nPixelFormat;
            m_pFrameData.nFrameID = pFrameData.nFrameID;
            m_pFrameData.nTimestamp = pFrameData.nTimestamp;
            m_pFrameData.pUserParam = pFrameData.pUserParam;
            // The whole dequeued buffer pointer, as well as its identifier and offsets, are kept
            // only on this path.
            m_pFrameBuffer = pFrameBuffer;
            m_nBufId = pFrameData.nBufID;
            m_nOffsetX = pFrameData.nOffsetX;
            m_nOffsetY = pFrameData.nOffsetY;
            // As with the callback setter, raising all three flags forces fresh conversions for
            // the new frame.
            m_bIsUpdateToRaw8 = true;
            m_bIsUpdateToRGB24 = true;
            m_bIsUpdateImgProcess = true;
        }

        /// <summary>
        /// 获取帧buffer指针
        /// </summary>
        /// <returns>帧buffer指针</returns>
        public IntPtr GetFrameBuffer()
        {
            // Zero for frames set through the callback path and after Destroy.
            return m_pFrameBuffer;
        }

        /// <summary>
        /// 获取帧缓存状态
        /// </summary>
        /// <returns>帧缓存状态</returns>
        public override GX_FRAME_STATUS_LIST GetStatus()
        {
            // Status, size, dimensions, format, ID and timestamp are read straight from the stored
            // frame struct, with no conversion state involved.
            return m_pFrameData.status;
        }

        /// <summary>
        /// 获取帧缓存outpu_buffer的大小
        /// </summary>
        /// <returns>帧缓存大小</returns>
        public override ulong GetPayloadSize()
        {
            // The stored size is an int, widened to ulong here.
            return (ulong)m_pFrameData.nImgSize;
        }

        /// <summary>
        /// 获取图像宽
        /// </summary>
        /// <returns>图像宽</returns>
        public override ulong GetWidth()
        {
            return (ulong)m_pFrameData.nWidth;
        }

        /// <summary>
        /// 获取图像高
        /// </summary>
        /// <returns>图像高</returns>
        public override ulong GetHeight()
        {
            return (ulong)m_pFrameData.nHeight;
        }

        /// <summary>
        /// 获取图像格式
        /// </summary>
        /// <returns>图像格式</returns>
        public override GX_PIXEL_FORMAT_ENTRY GetPixelFormat()
        {
            // The stored int format is cast back to the pixel-format enum that the ImageHelper
            // checks also use.
            return (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
        }

        /// <summary>
        /// 获取图像ID
        /// </summary>
        /// <returns>图像ID</returns>
        public override ulong GetFrameID()
        {
            return m_pFrameData.nFrameID;
        }

        /// <summary>
        /// 获取缓存时间戳
        /// </summary>
        /// <returns>时间戳</returns>
        public override ulong GetTimeStamp()
        {
            return m_pFrameData.nTimestamp;
        }

        /// <summary>
        /// 获取原始图像数据
        /// </summary>
        /// <returns>图像数据</returns>
        public override IntPtr GetBuffer()
        {
            // Returns the camera image pointer itself; nothing is copied, and no converted buffer
            // is involved.
            return m_pFrameData.pImgBuf;
        }

        /// <summary>
        /// 获取用户参数
        /// </summary>
        /// <returns>用户参数</returns>
        public override IntPtr GetUserParam()
        {
            return m_pFrameData.pUserParam;
        }

        /// <summary>
        /// 转换为8bit的灰度或者Raw数据
        /// </summary>
        /// <param name="emValidBits">转换位数</param>
        /// <returns>转换后的数据</returns>
        public override IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            // The valid-bit window is checked against the pixel format before the lock is taken,
            // so a bad request fails without touching the cache.
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);

            lock (m_objLocker)
            {
                // A new frame always converts. On the same frame, conversion repeats only when the
                // window changes. Example: after SetStFrameData, ConvertToRaw8(A) converts and
                // lowers the flag, a second call with A returns the same buffer, and a call with B
                // converts again.
                if (m_bIsUpdateToRaw8)
                {
                    __ConvertToRaw8(emValidBits);
                    m_bIsUpdateToRaw8 = false;
                }
                else
                {
                    if (m_emValidBits8 != emValidBits)
                    {
                        __ConvertToRaw8(emValidBits);
                    }
                }

                // Recorded after a successful conversion only, because an exception inside the
                // conversion leaves this line unreached.
                m_emValidBits8 = emValidBits;
                // This is the class's own buffer, overwritten by the next conversion or new frame
                // and freed by Destroy; callers copy out what they need to keep.
                return m_pProcessBit8;
            }
        }

        /// <summary>
        /// 转换为24bit的lRGB数据
        /// </summary>
        /// <param name="emValidBits">转换位数</param>
        /// <param name="emConvertType">转换所用插值算法</param>
        /// <param name="bFlip">图像是否要翻转图像的倒像</param>
        /// <returns>转换后的数据</returns>
        public override IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            // Checked outside the lock, as in ConvertToRaw8.
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);

            lock (m_objLocker)
            {
                bool bIsNotUpdateRGB = false;
                // All three inputs must match the cached ones for the result to be reused; a
                // change in just the flip flag is enough to force another conversion.
                if (m_emValidBits24 == emValidBits && m_emConvertType24 == emConvertType && m_bFlip24 == bFlip)
                {
                    bIsNotUpdateRGB = true;
                }

                // The new-frame flag overrides the match test, since a matching request still
                // refers to the previous frame's pixels.
                if (m_bIsUpdateToRGB24)
                {
                    __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                    m_bIsUpdateToRGB24 = false;
                }
                else
                {
                    if (!bIsNotUpdateRGB)
                    {
                        __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                    }
                }

                // The cache is updated after the conversion returns, so a throwing conversion
                // leaves the old parameters in place.
                m_emValidBits24 = emValidBits;
                m_emConvertType24 = emConvertType;
                m_bFlip24 = bFlip;

                return m_pConvertRGB24;
            }
        }

        /// <summary>
        /// 图像处理
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        /// <returns>处理后图像</returns>
        public override IntPtr ImageProcess(IImageProcessConfig objCfg)
        {
            // A null config is rejected with an invalid-parameter status before any state is
            // touched.
            if (objCfg == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced");
            }

            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
            IntPtr pBuffer = IntPtr.Zero;
            // The window comes from the config itself and is validated against the frame's pixel
            // format.
            emValidBits = objCfg.GetValidBit();
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);
            // The concrete config type is required, because the private paths clone it and read
            // its lookup tables; any other IImageProcessConfig implementation makes this cast
            // throw InvalidCastException.
            CImageProcessConfig objCImageCfg = (CImageProcessConfig)objCfg;

            lock (m_objLocker)
            {
                // RGB formats are reprocessed on every call with no caching. Gray formats go
                // through the mono path and everything else through the Bayer colour path, both of
                // which cache. All three write to the same output buffer.
                if (ImageHelper.GEV_IS_RGB((uint)m_pFrameData.nPixelFormat))
                {
                    __RGBImgProcess(ref objCImageCfg);
                    pBuffer = m_pProcessRGB24;
                }
                else if (ImageHelper.GEV_IS_GRAY((uint)m_pFrameData.nPixelFormat))
                {
                    __MonoProcess(objCImageCfg);
                    pBuffer = m_pProcessRGB24;
                }
                else
                {
                    __ColorProcess(objCImageCfg);
                    pBuffer = m_pProcessRGB24;
                }
            }

            return pBuffer;
        }
        #endregion public method

        #region private method
        /// <summary>
        /// 转换为8bit的灰度或者Raw数据
        /// </summary>
        /// <param name="emValidBits">转换位数</param>
        private void __ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            // One byte per output pixel. Example: 640 x 480 gives 307200 bytes. The raw image
            // pointer and the frame's own byte size are read here as the copy source.
            int nBufferLength = m_pFrameData.nWidth * m_pFrameData.nHeight;
            IntPtr pTempBuffer = m_pFrameData.pImgBuf;
            int nBufferLen = m_pFrameData.nImgSize;
            // Zero or negative dimensions are rejected before anything is allocated.
            if (nBufferLength <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }

            // RGB frames have no single-channel 8-bit form here, so they are refused with an
            // invalid-call status.
            if (ImageHelper.GEV_IS_RGB((uint)m_pFrameData.nPixelFormat))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Invalid operation");
            }

            //分配内存
            if (IntPtr.Zero == m_pProcessBit8)
            {
                // Allocated only when still zero, so later frames reuse the first allocation until
                // Destroy frees it.
                m_pProcessBit8 = Marshal.AllocHGlobal(nBufferLength);
            }
            // Is Raw8
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {
                // For formats already 8 bits per pixel, the frame is copied as is; the source and
                // destination lengths are both passed to UtilsHelper.Memcpy.
                UtilsHelper.Memcpy(pTempBuffer, nBufferLen, m_pProcessBit8, nBufferLength);
            }
            // Is Packed
            else if (ImageHelper.GX_PIXEL_IS_PACKED((uint)m_pFrameData.nPixelFormat))
            {
                // Packed formats are unpacked by the shared converter to MONO8 using the requested
                // valid bits and no flip. The output size comes from the converter for MONO8 at
                // the frame's dimensions.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8), "DxImageFormatConvertSetOutputPixelFormat");
                int nInputBufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nInputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                int nOutputBufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nOutputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, m_pFrameData.nImgSize, m_pProcessBit8, nOutputBufferSize, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, false), "DxImageFormatConvert");
            }
            //not Raw8
            else
            {
                // The remaining case is unpacked data wider than 8 bits, which DxRaw16toRaw8
                // reduces by keeping the bits chosen by the window.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pProcessBit8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
            }
        }

        /// <summary>
        /// 转换为24bit的RGB数据
        /// </summary>
        /// <param name="emValidBits">转换位数</param>
        /// <param name="emConvertType">转换所用插值算法</param>
        /// <param name="bFlip">图像是否要翻转图像的倒像</param>
        private void __ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            GX_PIXEL_COLOR_FILTER emLayOut = GX_PIXEL_COLOR_FILTER.NONE;
            // One byte per pixel for scratch and three for the output. Example: 640 x 480 gives
            // 307200 and 921600 bytes.
            int nBufferLength = m_pFrameData.nWidth * m_pFrameData.nHeight;
            int nRGBBufferLength = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;

            if (nBufferLength <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }

            if (IntPtr.Zero == m_pConvertRGB24)
            {
                // Allocated on first use and kept for later frames, like the other output buffers.
                m_pConvertRGB24 = Marshal.AllocHGlobal(nRGBBufferLength);
            }
            //not BGR8
            if (ImageHelper.GEV_IS_RGB8((uint)m_pFrameData.nPixelFormat) || ImageHelper.GEV_IS_YUV((uint)m_pFrameData.nPixelFormat))
            {
                // RGB8 and YUV frames are converted to BGR8 by the shared converter. Both buffer
                // sizes come from the converter, and the valid bits and flip flag are passed
                // through.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                int nInputBufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nInputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                int nOutputBufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nOutputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nInputBufferSize, m_pConvertRGB24, nOutputBufferSize, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, bFlip), "DxImageFormatConvert");
            }
            else if (ImageHelper.GEV_IS_BGR8((uint)m_pFrameData.nPixelFormat))
            {
                // A BGR8 frame already has the output layout, so it is copied unchanged.
                UtilsHelper.Memcpy(m_pFrameData.pImgBuf, m_pFrameData.nImgSize, m_pConvertRGB24, nRGBBufferLength);
            }
            else
            {
                // The Bayer layout derived from the pixel format tells the demosaicing calls which
                // colour each sensor site holds.
                emLayOut = ImageHelper.GetPixelColorFilter((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat);
                //8bit
                if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
                {
                    // 8-bit Bayer data is demosaiced directly into the output using the requested
                    // interpolation and flip.
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8toRGB24(m_pFrameData.pImgBuf, m_pConvertRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emConvertType, emLayOut, bFlip), "DxRaw8toRGB24");
                }
                // is packed
                else if (ImageHelper.GX_PIXEL_IS_PACKED((uint)m_pFrameData.nPixelFormat))
                {
                    // Packed Bayer data goes through the converter with the interpolation type set
                    // first. The output size is queried for RGB8, which takes the same three bytes
                    // per pixel as BGR8.
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetInterpolationType(m_hImgFormatConvert, emConvertType), "DxImageFormatConvertSetInterpolationType");
                    int nInputBufferSize = 0;
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nInputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                    int nOutputBufferSize = 0;
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nOutputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nInputBufferSize, m_pConvertRGB24, nOutputBufferSize, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, bFlip), "DxImageFormatConvert");
                }
                //Raw16
                else
                {
                    // Wider unpacked Bayer data takes two steps: DxRaw16toRaw8 reduces it into the
                    // scratch buffer, then DxRaw8toRGB24 demosaics from there. The scratch buffer
                    // is allocated only if no earlier path made it.
                    if (IntPtr.Zero == m_pConvertBit8Temp)
                    {
                        m_pConvertBit8Temp = Marshal.AllocHGlobal(nBufferLength);
                    }

                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pConvertBit8Temp, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");

                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8toRGB24(m_pConvertBit8Temp, m_pConvertRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emConvertType, emLayOut, bFlip), "DxRaw8toRGB24");
                }
            }
        }

        /// <summary>
        /// 转换为RGB图像处理
        /// </summary>
        /// <param name="objCImageCfg">图像处理参数</param>
        private void __RGBImgProcess(ref CImageProcessConfig objCImageCfg)
        {
            // Channel order for DxImageImprovmentEx: RGB only for RGB8 frames, BGR for every other
            // RGB format.
            DX_RGB_CHANNEL_ORDER RGBOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            UInt32 nRGBBufferLength = (UInt32)(m_pFrameData.nWidth * m_pFrameData.nHeight * 3);
            bool bIsRGB8 = ImageHelper.GEV_IS_RGB8((uint)m_pFrameData.nPixelFormat);
            if (bIsRGB8)
            {
                RGBOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            }
            else
            {
                RGBOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_BGR;
            }

            // Both lookup tables come from the config and must exist; if either is zero, an
            // invalid-parameter exception is thrown before any buffer is allocated.
            IntPtr pGammaLut = objCImageCfg.GetGammaLut();
            IntPtr pContrastLut = objCImageCfg.GetContrastLut();
            if (IntPtr.Zero == pGammaLut || IntPtr.Zero == pContrastLut)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced pGammaLut/pContrasrLut");
            }

            //分配内存
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                // Three bytes per pixel, allocated only when still zero.
                m_pProcessRGB24 = Marshal.AllocHGlobal((int)nRGBBufferLength);
            }

            if (ImageHelper.GEV_IS_BGR8((uint)m_pFrameData.nPixelFormat) || ImageHelper.GEV_IS_RGB8((uint)m_pFrameData.nPixelFormat))
            {
                // For RGB8 and BGR8 frames, enhancement first runs straight from the camera image
                // into the output buffer.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageImprovmentEx(m_pFrameData.pImgBuf, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, objCImageCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, RGBOrder), "DxImageImprovmentEx");
            }

            GX_PIXEL_FORMAT_ENTRY nPixelFormat = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
            // An RGB8 result is still in RGB order, so it is converted in place to BGR8 through a
            // temporary buffer, applying the config's flip. The temporary is freed before the
            // status is checked, so a failed conversion does not leak it.
            if (bIsRGB8)
            {
                int nInputBufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nInputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objCImageCfg.GetValidBit()), "DxImageFormatConvertSetValidBits");
                int nOutputBufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nOutputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                IntPtr pTempBuffer = Marshal.AllocHGlobal(nOutputBufferSize);
                ErrorHelper.CheckPointer(pTempBuffer);
                int nRet = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pProcessRGB24, nInputBufferSize, pTempBuffer, nOutputBufferSize, nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, objCImageCfg.IsConvertFlip());
                UtilsHelper.Memcpy(pTempBuffer, nOutputBufferSize, m_pProcessRGB24, nRGBBufferLength);
                Marshal.FreeHGlobal(pTempBuffer);
                ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvert");
            }
            else
            {
                // A flipped BGR8 frame only needs its already enhanced output mirrored vertically.
                if (ImageHelper.GEV_IS_BGR8((uint)m_pFrameData.nPixelFormat) && objCImageCfg.IsConvertFlip())
                {
                    __FlipImagebuffer();
                }
                else
                {
                    // Other RGB formats, and BGR8 without flip, are converted from the camera
                    // image to BGR8 in a temporary buffer and enhanced from there into the output.
                    // For BGR8 this replaces what the first enhancement wrote.
                    int nInputBufferSize = 0;
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nInputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objCImageCfg.GetValidBit()), "DxImageFormatConvertSetValidBits");
                    int nOutputBufferSize = 0;
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nOutputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                    IntPtr pTempBuffer = Marshal.AllocHGlobal(nOutputBufferSize);
                    ErrorHelper.CheckPointer(pTempBuffer);
                    int nRet = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nInputBufferSize, pTempBuffer, nOutputBufferSize, nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, objCImageCfg.IsConvertFlip());
                    // On conversion failure the temporary is freed before the check reports the
                    // error; on success it is freed after enhancement, before that status is
                    // checked.
                    if (nRet != 0)
                    {
                        Marshal.FreeHGlobal(pTempBuffer);
                    }
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvert");
                    nRet = DxImageProc.DxImageImprovmentEx(pTempBuffer, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, objCImageCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, RGBOrder);
                    Marshal.FreeHGlobal(pTempBuffer);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageImprovmentEx");
                }
            }
        }

        /// <summary>
        /// 翻转图像buffer
        /// </summary>
        private void __FlipImagebuffer()
        {
            // Mirrors the processed BGR image top to bottom in managed memory. Row r is copied to
            // row height-1-r, each row being width*3 bytes. Example: with height 4, row 0 goes to
            // row 3 and row 3 to row 0.
            uint nWidth = (uint)m_pFrameData.nWidth;
            uint nHeight = (uint)m_pFrameData.nHeight;
            uint nTempLength = nWidth * nHeight * 3;
            byte[] pTempBuf = new byte[nTempLength];
            byte[] pTmpImgBuf = new byte[nTempLength];
            // The unmanaged image is copied into one array, rows are rearranged into a second, and
            // the result is copied back over the same unmanaged buffer.
            Marshal.Copy(m_pProcessRGB24, pTmpImgBuf, 0, (int)nTempLength);
            for (uint nLoop = 0; nLoop < nHeight; nLoop++)
            {
                Buffer.BlockCopy(pTmpImgBuf, (int)nLoop * (int)nWidth * 3, pTempBuf, ((int)nHeight - (int)nLoop - 1) * (int)nWidth * 3, (int)nWidth * 3);
            }
            Marshal.Copy(pTempBuf, 0, m_pProcessRGB24, (int)nTempLength);
        }

        /// <summary>
        /// 彩色图像处理
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        private void __ColorProcess(CImageProcessConfig objCfg)
        {
            // The comparison runs before the flag test on purpose. On the first call it clones the
            // config into m_imageProcessConfig, which __ColorImgProcess then updates without a
            // null check.
            bool bIsNotNeedReProcess = __IsCfgParamSame(objCfg);
            // A new frame always processes. After that, processing repeats only when some compared
            // config field has changed.
            if (m_bIsUpdateImgProcess)
            {
                __ColorImgProcess(objCfg);
                m_bIsUpdateImgProcess = false;
            }
            else
            {
                if (!bIsNotNeedReProcess)
                {
                    __ColorImgProcess(objCfg);
                }
            }
        }

        /// <summary>
        /// 彩色图像处理
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        private void __ColorImgProcess(CImageProcessConfig objCfg)
        {
            COLOR_IMG_PROCESS stColorImgProcess = new COLOR_IMG_PROCESS();
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
            // Scratch bytes (one per pixel) and output bytes (three per pixel) are worked out
            // before anything else; non-positive dimensions throw.
            int nBufferLength = m_pFrameData.nWidth * m_pFrameData.nHeight;
            int nRGBBufferLength = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;

            if (nBufferLength <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            emValidBits = objCfg.GetValidBit();

            // Rebuilds the lookup table and colour-correction matrix on every run and fills the
            // native parameter struct with pointers to them.
            __GetColorImgProcess(ref objCfg, ref stColorImgProcess);

            if (IntPtr.Zero == m_pProcessRGB24)
            {
                m_pProcessRGB24 = Marshal.AllocHGlobal(nRGBBufferLength);
            }
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {

                // 8-bit Bayer input is processed directly from the camera image into the output.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(m_pFrameData.pImgBuf, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stColorImgProcess), "DxRaw8ImgProcess");
            }
            else
            {
                if (IntPtr.Zero == m_pConvertBit8Temp)
                {
                    m_pConvertBit8Temp = Marshal.AllocHGlobal(nBufferLength);
                }

                // Packed Bayer data is unpacked like packed mono data; unpacked wider data is reduced
                // with DxRaw16toRaw8.
                if (ImageHelper.GX_PIXEL_IS_PACKED((uint)m_pFrameData.nPixelFormat))
                {
                    __ConvertPackedToRaw8(emValidBits);
                }
                else
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pConvertBit8Temp, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
                }
                // Wider input is first reduced into the scratch buffer, by unpacking or by
                // DxRaw16toRaw8, and then processed from there.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(m_pConvertBit8Temp, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stColorImgProcess), "DxRaw8ImgProcess");
            }

            // The snapshot is updated only after processing succeeds, so the next __IsCfgParamSame
            // call compares against the settings that produced the current output.
            m_imageProcessConfig.SetContrastParam(objCfg.GetContrastParam());
            m_imageProcessConfig.SetConvertType(objCfg.GetConvertType());
            m_imageProcessConfig.SetGammaParam(objCfg.GetGammaParam());
            m_imageProcessConfig.SetLightnessParam(objCfg.GetLightnessParam());
            m_imageProcessConfig.SetSaturationParam(objCfg.GetSaturationParam());
            m_imageProcessConfig.SetSharpenParam(objCfg.GetSharpenParam());
            m_imageProcessConfig.SetValidBit(objCfg.GetValidBit());
            m_imageProcessConfig.EnableColorCorrection(objCfg.IsColorCorrection());
            m_imageProcessConfig.EnableConvertFlip(objCfg.IsConvertFlip());
            m_imageProcessConfig.EnableDefectivePixelCorrect(objCfg.IsDefectivePixelCorrect());
            m_imageProcessConfig.EnableDenoise(objCfg.IsDenoise());
            m_imageProcessConfig.EnableSharpen(objCfg.IsSharpen());
            m_imageProcessConfig.EnableColorCorrection(objCfg.IsColorCorrection());
        }

        /// <summary>
        /// 黑白相机图像处理
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        private void __MonoProcess(CImageProcessConfig objCfg)
        {
            // Called first so that on the first call the snapshot exists before __MonoImgProcess
            // updates it.
            bool bIsNotNeedReProcess = __IsCfgParamSame(objCfg);
            // 图像是否要处理
            if (m_bIsUpdateImgProcess)
            {
                // New frames always process; later calls on the same frame reprocess only when a
                // mono-relevant field differs.
                __MonoImgProcess(objCfg);
                m_bIsUpdateImgProcess = false;
            }
            else
            {
                if (!bIsNotNeedReProcess)
                {
                    __MonoImgProcess(objCfg);
                }
            }
        }

        /// <summary>
        /// 黑白相机图像处理
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        private void __MonoImgProcess(CImageProcessConfig objCfg)
        {
            MONO_IMG_PROCESS stMonoImgProcess = new MONO_IMG_PROCESS();
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
            // One byte per pixel for both the scratch buffer and the mono output; non-positive
            // dimensions throw.
            int nBufferLength = m_pFrameData.nWidth * m_pFrameData.nHeight;

            if (nBufferLength <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            emValidBits = objCfg.GetValidBit();

            // The mono parameters need only the lookup table, sharpening and pixel correction; no
            // colour-correction matrix is built.
            __GetMonoImgProcess(ref objCfg, ref stMonoImgProcess);

            //分配内存
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                // If the mono path is the first to allocate, the output buffer gets width*height
                // bytes, one per pixel.
                m_pProcessRGB24 = Marshal.AllocHGlobal(nBufferLength);
            }
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {
                // 8-bit mono input is processed directly from the camera image.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(m_pFrameData.pImgBuf, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stMonoImgProcess), "DxMono8ImgProcess");
            }
            else
            {
                // Wider mono input is reduced into the scratch buffer, by the packed unpacker or
                // DxRaw16toRaw8, and then processed from there.
                if (IntPtr.Zero == m_pConvertBit8Temp)
                {
                    m_pConvertBit8Temp = Marshal.AllocHGlobal(nBufferLength);
                }
                GX_PIXEL_FORMAT_ENTRY nPixelFormat = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
                if (ImageHelper.GX_PIXEL_IS_PACKED((uint)nPixelFormat))
                {
                    __ConvertPackedToRaw8(emValidBits);
                }
                else
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pConvertBit8Temp, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
                }
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(m_pConvertBit8Temp, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stMonoImgProcess), "DxMono8ImgProcess");
            }


            // Only the fields that the gray branch of __IsCfgParamSame compares are copied into
            // the snapshot.
            m_imageProcessConfig.SetContrastParam(objCfg.GetContrastParam());
            m_imageProcessConfig.SetGammaParam(objCfg.GetGammaParam());
            m_imageProcessConfig.SetLightnessParam(objCfg.GetLightnessParam());
            m_imageProcessConfig.SetSharpenParam(objCfg.GetSharpenParam());
            m_imageProcessConfig.SetValidBit(objCfg.GetValidBit());
            m_imageProcessConfig.EnableDefectivePixelCorrect(objCfg.IsDefectivePixelCorrect());
            m_imageProcessConfig.EnableSharpen(objCfg.IsSharpen());
        }

        /// <summary>
        /// Unpacks a packed frame through the shared converter into the 8-bit scratch buffer, the
        /// valid-bit window choosing the bits kept, without flipping.
        /// </summary>
        /// <param name="emValidBits">转换位数</param>
        private void __ConvertPackedToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            GX_PIXEL_FORMAT_ENTRY nPixelFormat = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
            // The converter settings are shared with the other paths, so output format, sizes and
            // valid bits are all set again here before converting.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8), "DxImageFormatConvertSetOutputPixelFormat");
            int nInputBufferSize = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nInputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
            int nOutputBufferSize = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref nOutputBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
            // The input size from the converter is passed as the source length, and the output
            // goes into the scratch buffer that the caller has already allocated.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nInputBufferSize, m_pConvertBit8Temp, nOutputBufferSize, nPixelFormat, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, false), "DxImageFormatConvert");
        }

        /// <summary>
        /// 判断图像处理参数是否变化
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        /// <returns>图像处理参数是否相同</returns>
        private bool __IsCfgParamSame(CImageProcessConfig objCfg)
        {
            // Returns true only when the request matches the snapshot. With no snapshot yet, it
            // clones the request and returns false, so the first processing always runs.
            bool bIsNotNeedReProcess = false;
            if (null == m_imageProcessConfig)
            {
                m_imageProcessConfig = objCfg.Clone();
                return bIsNotNeedReProcess;
            }
            // Colour frames compare twelve fields, including interpolation type, saturation,
            // denoise, flip and colour correction. Gray frames compare the seven fields that
            // __MonoImgProcess stores.
            if (!ImageHelper.GEV_IS_GRAY((uint)m_pFrameData.nPixelFormat))
            {
                bIsNotNeedReProcess = m_imageProcessConfig.GetContrastParam() == objCfg.GetContrastParam() &&
                m_imageProcessConfig.GetConvertType() == objCfg.GetConvertType() &&
                m_imageProcessConfig.GetGammaParam() == objCfg.GetGammaParam() &&
                m_imageProcessConfig.GetLightnessParam() == objCfg.GetLightnessParam() &&
                m_imageProcessConfig.GetSaturationParam() == objCfg.GetSaturationParam() &&
                m_imageProcessConfig.GetSharpenParam() == objCfg.GetSharpenParam() &&
                m_imageProcessConfig.GetValidBit() == objCfg.GetValidBit() &&
                m_imageProcessConfig.IsConvertFlip() == objCfg.IsConvertFlip() &&
                m_imageProcessConfig.IsDefectivePixelCorrect() == objCfg.IsDefectivePixelCorrect() &&
                m_imageProcessConfig.IsDenoise() == objCfg.IsDenoise() &&
                m_imageProcessConfig.IsSharpen() == objCfg.IsSharpen() &&
                m_imageProcessConfig.IsColorCorrection() == objCfg.IsColorCorrection();
            }
            else
            {
                bIsNotNeedReProcess = m_imageProcessConfig.GetContrastParam() == objCfg.GetContrastParam() &&
                m_imageProcessConfig.GetGammaParam() == objCfg.GetGammaParam() &&
                m_imageProcessConfig.GetLightnessParam() == objCfg.GetLightnessParam() &&
                m_imageProcessConfig.GetSharpenParam() == objCfg.GetSharpenParam() &&
                m_imageProcessConfig.GetValidBit() == objCfg.GetValidBit() &&
                m_imageProcessConfig.IsDefectivePixelCorrect() == objCfg.IsDefectivePixelCorrect() &&
                m_imageProcessConfig.IsSharpen() == objCfg.IsSharpen();
            }
            return bIsNotNeedReProcess;
        }

        /// <summary>
        /// 获得彩色图像处理参数
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        /// <param name="stColorImgProcess">彩色图像处理参数</param>
        private void __GetColorImgProcess(ref CImageProcessConfig objCfg, ref COLOR_IMG_PROCESS stColorImgProcess)
        {
            // Interpolation type and Bayer layout come from the config and the frame's pixel
            // format respectively.
            GX_BAYER_CONVERT_TYPE_LIST emConvertType = objCfg.GetConvertType();
            GX_PIXEL_COLOR_FILTER emLayOut = ImageHelper.GetPixelColorFilter((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat);
            //画质增强参数
            __GetLut(ref objCfg);

            // 颜色校正参数
            __CalcCCParam(ref objCfg);

            // Convert.ToByte turns each boolean into 1 or 0 for the native struct.
            stColorImgProcess.bAccelerate = Convert.ToByte(objCfg.IsAccelerate());
            stColorImgProcess.bDefectivePixelCorrect = Convert.ToByte(objCfg.IsDefectivePixelCorrect());
            stColorImgProcess.bDenoise = Convert.ToByte(objCfg.IsDenoise());
            stColorImgProcess.bFlip = Convert.ToByte(objCfg.IsConvertFlip());
            stColorImgProcess.bSharpness = Convert.ToByte(objCfg.IsSharpen());
            stColorImgProcess.cvType = emConvertType;
            stColorImgProcess.emLayOut = emLayOut;
            stColorImgProcess.fSharpFactor = (float)objCfg.GetSharpenParam();
            // The struct points into memory this class owns; it stays valid until the next
            // processing run or Destroy.
            stColorImgProcess.parrCC = m_parrCC;
            // This must match the CC_BUFFER_LENGTH bytes allocated and passed in __CalcCCParam.
            stColorImgProcess.nCCBufLength = CImageProcessConfig.CC_BUFFER_LENGTH;
            stColorImgProcess.pProLut = m_pProLut;
            stColorImgProcess.nLutLength = m_nLutLength;
        }

        /// <summary>
        /// 获得黑白图像处理参数
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        /// <param name="stMonoImgProcess">黑白图像处理参数</param>
        private void __GetMonoImgProcess(ref CImageProcessConfig objCfg, ref MONO_IMG_PROCESS stMonoImgProcess)
        {

            //画质增强Lut参数
            __GetLut(ref objCfg);

            // Flags and the sharpen factor are set just as in the colour struct, leaving out
            // denoise, flip and colour correction.
            stMonoImgProcess.bAccelerate = Convert.ToByte(objCfg.IsAccelerate());
            stMonoImgProcess.bDefectivePixelCorrect = Convert.ToByte(objCfg.IsDefectivePixelCorrect());
            stMonoImgProcess.bSharpness = Convert.ToByte(objCfg.IsSharpen());
            stMonoImgProcess.fSharpFactor = (float)objCfg.GetSharpenParam();
            stMonoImgProcess.nLutLength = m_nLutLength;
            stMonoImgProcess.pProLut = m_pProLut;
        }

        /// <summary>
        /// 获得图像处理Lut参数
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        private void __GetLut(ref CImageProcessConfig objCfg)
        {
            // 图像处理画质增强
            if (IntPtr.Zero != m_pProLut)
            {
                // The previous table is released first, so each run gets a table sized and filled
                // for the current contrast, gamma and lightness.
                Marshal.FreeHGlobal(m_pProLut);
                m_pProLut = IntPtr.Zero;
            }

            // Two-call pattern: the first call passes a zero pointer to get the required length,
            // and the second fills the buffer allocated at that length.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetLut(objCfg.GetContrastParam(), objCfg.GetGammaParam(), objCfg.GetLightnessParam(), IntPtr.Zero, ref m_nLutLength), "DxGetLut");
            // The length is unsigned, so this check catches only a reported length of zero.
            if (m_nLutLength <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "The length of the obtained lut file is invalid.");
            }

            m_pProLut = Marshal.AllocHGlobal(m_nLutLength);

            if (m_pProLut == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY, "Memory allocate failed");
            }
            // Same three parameters as the sizing call, so the table matches the length just
            // allocated.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetLut(objCfg.GetContrastParam(), objCfg.GetGammaParam(), objCfg.GetLightnessParam(), m_pProLut, ref m_nLutLength), "DxGetLut");
        }

        /// <summary>
        /// 获得图像处理色彩校正参数
        /// </summary>
        /// <param name="objCfg">图像处理参数</param>
        private void __CalcCCParam(ref CImageProcessConfig objCfg)
        {
            // The old matrix is released before a new one is allocated for this run.
            if (IntPtr.Zero != m_parrCC)
            {
                Marshal.FreeHGlobal(m_parrCC);
                m_parrCC = IntPtr.Zero;
            }

            // CC_BUFFER_LENGTH bytes are allocated for the matrix. The same count is passed to the
            // native call and stored in nCCBufLength.
            m_parrCC = Marshal.AllocHGlobal(CImageProcessConfig.CC_BUFFER_LENGTH);

            if (m_parrCC == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY, "Memory allocate failed");
            }
            // Either the library derives the matrix from the config's colour-correction value, or
            // it uses the user-set transform factors; saturation is narrowed to short in both
            // cases.
            if (!objCfg.IsUserSetCCParam())
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCCParam(objCfg.GetColorCorrectionParam(), (short)objCfg.GetSaturationParam(), m_parrCC, CImageProcessConfig.CC_BUFFER_LENGTH), "DxCalcCCParam");
            }
            else
            {
                COLOR_TRANSFORM_FACTOR ccParam = objCfg.GetUserCCParam();
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcUserSetCCParam(ref ccParam, (short)objCfg.GetSaturationParam(), m_parrCC, CImageProcessConfig.CC_BUFFER_LENGTH), "DxCalcUserSetCCParam");
            }
        }
        #endregion private method
    }
}
