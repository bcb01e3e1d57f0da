/*
 * Runs camera image processing through the native DxImageProc library: it computes or loads lookup
 * tables, corrects static defect pixels, and turns a frame into displayable output through
 * ImageImprovment. ImageImprovment records the source pixel format in m_emPixelFormatEntry and
 * sends RGB-family, gray and all other (Bayer) formats to separate private paths, which read that
 * field instead of their argument. The paths share a format-convert handle that __CheckHandle
 * creates on first use. Non-8-bit gray and Bayer input is first converted into an unmanaged 8-bit
 * scratch buffer that only grows and is reused across calls. Each path locks the mutex taken from
 * the configuration while it reads the configuration's tables and parameters, and the finalizer
 * releases the scratch buffer and the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// Image processing class, supports three basic functions 
    /// (1) raw 8bit image to color image(support rgb image display 
    /// use drawing control class),(2) color enhancement, 
    /// (3) conversion pixel format conversion
    /// </summary>
    internal class CGXImageProcess : IGXImageProcess
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CGXImageProcess()
        {
        }

        /// <summary>
        /// Desconstructor
        /// </summary>
        ~CGXImageProcess()
        {
            // The scratch buffer exists only after a non-8-bit gray or Bayer frame has been
            // processed, so it is freed only when allocated, and its size is reset along with it.
            if (IntPtr.Zero != m_ptrTempBufferbit8)
            {
                Marshal.FreeHGlobal(m_ptrTempBufferbit8);
                m_ptrTempBufferbit8 = IntPtr.Zero;
                m_bufferBit8Size = 0;
            }

            // The convert handle is created lazily by __CheckHandle, so an instance that never
            // processed an image has nothing to destroy.
            if (m_hImgFormatConvert != IntPtr.Zero)
            {
                DxImageProc.DxImageFormatConvertDestroy(m_hImgFormatConvert);
            }
        }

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
            // The native call takes an unsigned by-reference length, so the caller's int goes
            // through a UInt32 and the value written back is cast to int again.
            UInt32 temp = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCameraLutBuffer(nContrastParam, dGamma, nLightness,
                                                                           pLut, ref temp), "DxCalcCameraLutBuffer");
            // If the status check throws, this line is not reached and the caller's length keeps
            // its original value.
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
            // Same length round-trip as CalculaLut: int to UInt32 for the native call, then back
            // to int once the status has been checked.
            UInt32 temp = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxReadLutFile(strLutFilePath, pLut, ref temp), "DxReadLutFile");
            pnLutLength = (Int32)temp;
        }

        /// <summary>
        /// Static bad point interpolation 
        /// </summary>
        /// <param name="pInputBuffer">Image buffer before defect correction, the value is float dealRawImage (void *pBuffer, VxUint32 nImgWidth, VxUint32 nImgHeight, VxInt32 nOffsetX, VxInt32 nOffsetY, VxUint32 nImgWidthMax, VxUint32 bitInfo, ImageDataInfo *pGrayBuf, VxUint8 *pOutputBuf) function pBuffer Value</param>
        /// <param name="pOutputBuffer">Image buffer after defect correction.It is the same as the Image buffer of dealRawImage before defect correction.And it is the same as the pOutputBuffer pointer outputted by dealRawImage</param>
        /// <param name="stGxDefectCorrection">Image related information for processing defect points</param>
        /// <param name="pDefectPosBuffer">The pDefectPosBuffer.Usually want to return to the application to fill with 0</param>
        /// <param name="nDefectPosBufferSize">The size of pDefectPosBuffer</param>
        public override void StaticDefectCorrection(IntPtr pInputBuffer, IntPtr pOutputBuffer,
            GX_STATIC_DEFECT_CORRECTION stGxDefectCorrection,
            IntPtr pDefectPosBuffer, UInt32 nDefectPosBufferSize)
        {
            // Every pointer and the defect-position size are checked before any native call, and a
            // size of zero is rejected by __LengthValid.
            __PointerValid(pInputBuffer);
            __PointerValid(pOutputBuffer);
            __PointerValid(pDefectPosBuffer);
            __LengthValid(nDefectPosBufferSize);

            // The public structure is copied field by field into the native
            // STATIC_DEFECT_CORRECTION layout that DxStaticDefectCorrection takes, so a field
            // added to one must also be copied here.
            STATIC_DEFECT_CORRECTION stStaticDefect = new STATIC_DEFECT_CORRECTION();
            stStaticDefect.nImgWidth = stGxDefectCorrection.nImgWidth;
            stStaticDefect.nImgHeight = stGxDefectCorrection.nImgHeight;
            stStaticDefect.nImgOffsetX = stGxDefectCorrection.nImgOffsetX;
            stStaticDefect.nImgOffsetY = stGxDefectCorrection.nImgOffsetY;
            stStaticDefect.nImgWidthMax = stGxDefectCorrection.nImgWidthMax;
            stStaticDefect.emActualBits = stGxDefectCorrection.emActualBits;
            stStaticDefect.nBayerType = stGxDefectCorrection.nBayerType;

            ErrorHelper.CheckDxErrorCode(DxImageProc.DxStaticDefectCorrection(pInputBuffer, pOutputBuffer, stStaticDefect,
                       pDefectPosBuffer, nDefectPosBufferSize), "DxStaticDefectCorrection");
        }

        /// <summary>
        /// Color Image Processing Functions
        /// </summary>
        /// <param name="stImgInfo">Raw8 Image info that will be processed</param>
        /// <param name="pOutputBuf">the buffer that output img</param>
        /// <param name="objCfg">Image Process Configuration</param>
        public override void ImageImprovment(ref GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            __PointerValid(pOutputBuf);
            if (objCfg == null)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced objCfg");
            }
            // Creating the convert handle up front means each private path can pass
            // m_hImgFormatConvert to the converter functions.
            __CheckHandle();

            // The private paths and __FlipImagebuffer read the format from this field, not from
            // stImgInfo, so it must be set before dispatching.
            m_emPixelFormatEntry = stImgInfo.emSrcFormat;
            // RGB is tested first and gray second, so any format that is neither, Bayer included,
            // falls through to the Bayer path.
            if (ImageHelper.GEV_IS_RGB((UInt32)m_emPixelFormatEntry))
            {
                __RGBImgProcess(stImgInfo, pOutputBuf, objCfg);
            }
            else if (ImageHelper.GEV_IS_GRAY((UInt32)m_emPixelFormatEntry))
            {
                __MonoImgProcess(stImgInfo, pOutputBuf, objCfg);
            }
            else
            {
                __BayerImgProcess(stImgInfo, pOutputBuf, objCfg);
            }
        }

        /// <summary>
        /// Image convert Processing
        /// </summary>
        /// <param name="objFrameData">Convert frame data</param>
        /// <param name="pOutputBuf">the buffer that output img</param>
        /// <param name="objCfg">Image Process Configuration</param>
        public override void ImageImprovment(IBaseData objFrameData, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            // Only the buffer, size and pixel format of the frame are copied into the info
            // structure before delegating to the ref overload, which does all validation.
            GX_IMAGE_INFO stImgInfo = new GX_IMAGE_INFO();
            stImgInfo.pInputBuffer = objFrameData.GetBuffer();
            stImgInfo.nHeight = (UInt32)objFrameData.GetHeight();
            stImgInfo.nWidth = (UInt32)objFrameData.GetWidth();
            stImgInfo.emSrcFormat = objFrameData.GetPixelFormat();
            ImageImprovment(ref stImgInfo, pOutputBuf, objCfg);
        }

        #region privatefunction

        /// <summary>
        /// RGB image processing
        /// </summary>
        /// <param name="stImgInfo">Image info that will be processed</param>
        /// <param name="pOutputBuf">the buffer that output img</param>
        /// <param name="objCfg">Image Process Configuration </param>
        private void __RGBImgProcess(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            Int32 nStatus = 0;
            DX_RGB_CHANNEL_ORDER RgbOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            CImageProcessConfig objImageProcessCfg = objCfg as CImageProcessConfig;
            // Only RGB8 sets this flag, so BGR8 and every other RGB-family format are handled with
            // BGR channel order.
            Boolean bIsRgb = ImageHelper.GEV_IS_RGB8((UInt32)m_emPixelFormatEntry);

            if (bIsRgb)
            {
                RgbOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            }
            else
            {
                RgbOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_BGR;
            }

            // The shared field is replaced by the configuration's own mutex, so the lock below
            // serialises all users of the same configuration and its tables, not just this
            // instance.
            m_objLocker = objImageProcessCfg.GetMutex();
            lock (m_objLocker)
            {
                IntPtr pGammaLut = objImageProcessCfg.GetGammaLut();
                IntPtr pContrastLut = objImageProcessCfg.GetContrastLut();

                // Both tables must already exist in the configuration; a missing one fails here
                // before any native call touches the buffers.
                if (pGammaLut == IntPtr.Zero || pContrastLut == IntPtr.Zero)
                {
                    throw new CGalaxyException(GxErrorDefinition.GX_STATUS_ERROR, "NULL pointer dereferenced");
                }

                // RGB8 and BGR8 are enhanced straight from the input into the caller's output
                // buffer; other RGB-family formats are enhanced later, after conversion.
                if (ImageHelper.GEV_IS_BGR8((UInt32)m_emPixelFormatEntry) || ImageHelper.GEV_IS_RGB8((UInt32)m_emPixelFormatEntry))
                {
                    nStatus = DxImageProc.DxImageImprovmentEx(stImgInfo.pInputBuffer, pOutputBuf,
                        stImgInfo.nWidth, stImgInfo.nHeight,
                        objImageProcessCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, RgbOrder);
                    ErrorHelper.CheckDxErrorCode(nStatus, "DxImageImprovmentEx");
                }

                // For RGB8 the enhanced output is still in RGB order, so it is run through the
                // converter to BGR8, applying the configured flip, and written back over the
                // output buffer.
                if (bIsRgb)
                {
                    __CheckHandle();

                    // This size is computed for the RGB8 input layout and serves both as the
                    // converter's input length and as the destination size of the final copy.
                    int nSrcBufferSize = 0;
                    //Gets the buffer size of the data conversion
                    nStatus = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emPixelFormatEntry,
                            stImgInfo.nWidth, stImgInfo.nHeight, ref nSrcBufferSize);
                    ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertGetBufferSizeForConversion");

                    nStatus = DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8);
                    ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetOutputPixelFormat");

                    nStatus = DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objImageProcessCfg.GetValidBit());
                    ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetValidBits");

                    int nBufferSize = 0;
                    //Gets the buffer size of the data conversion
                    nStatus = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8,
                        stImgInfo.nWidth, stImgInfo.nHeight, ref nBufferSize);
                    ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertGetBufferSizeForConversion");

                    // The converter reads from pOutputBuf, so its result goes to a separate
                    // unmanaged buffer that is copied back afterwards.
                    IntPtr pTempOutputBuf = Marshal.AllocHGlobal(nBufferSize);
                    nStatus = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, pOutputBuf, nSrcBufferSize,
                            pTempOutputBuf, nBufferSize, m_emPixelFormatEntry, stImgInfo.nWidth, stImgInfo.nHeight, objImageProcessCfg.IsConvertFlip());

                    // The temporary buffer is freed before the status is checked so a failed
                    // conversion does not leave it allocated.
                    if (nStatus != GxErrorDefinition.DX_OK)
                    {
                        Marshal.FreeHGlobal(pTempOutputBuf);
                        ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetValidBits");
                    }

                    // Copies the converted BGR8 bytes from the temporary buffer back into the
                    // caller's output buffer.
                    UtilsHelper.Memcpy(pTempOutputBuf, nBufferSize, pOutputBuf, nSrcBufferSize);
                    Marshal.FreeHGlobal(pTempOutputBuf);
                }
                else
                {
                    // BGR8 was already enhanced into pOutputBuf above, so when a flip is requested
                    // only the rows need reversing in place.
                    if (ImageHelper.GEV_IS_BGR8((UInt32)m_emPixelFormatEntry) && objImageProcessCfg.IsConvertFlip())
                    {
                        __FlipImagebuffer(stImgInfo, pOutputBuf);
                    }
                    else
                    {
                        // Reached by BGR8 without flip and by every RGB-family format other than
                        // RGB8: the original input is converted to BGR8 and then enhanced into the
                        // output, replacing anything written above.
                        __CheckHandle();

                        int nInputBufferSize = 0;
                        //Gets the buffer size of the data conversion
                        nStatus = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emPixelFormatEntry,
                                stImgInfo.nWidth, stImgInfo.nHeight, ref nInputBufferSize);
                        ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertGetBufferSizeForConversion");

                        nStatus = DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8);
                        ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetOutputPixelFormat");

                        nStatus = DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objImageProcessCfg.GetValidBit());
                        ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetValidBits");

                        int nConvertBufferSize = 0;
                        //Gets the buffer size of the data conversion
                        nStatus = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8,
                            stImgInfo.nWidth, stImgInfo.nHeight, ref nConvertBufferSize);
                        ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertGetBufferSizeForConversion");

                        IntPtr pConvertBuf = Marshal.AllocHGlobal(nConvertBufferSize);
                        // The source here is the original input buffer, not pOutputBuf, and the
                        // converter applies the configured flip itself, so no separate flip is
                        // needed on this path.
                        nStatus = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, stImgInfo.pInputBuffer, nInputBufferSize,
                                pConvertBuf, nConvertBufferSize, m_emPixelFormatEntry, stImgInfo.nWidth, stImgInfo.nHeight, objImageProcessCfg.IsConvertFlip());

                        if (nStatus != GxErrorDefinition.DX_OK)
                        {
                            Marshal.FreeHGlobal(pConvertBuf);
                            ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetValidBits");
                        }

                        // The converted buffer is enhanced with BGR order into the output, then
                        // freed before the status check so it is released on failure too.
                        nStatus = DxImageProc.DxImageImprovmentEx(pConvertBuf, pOutputBuf,
                            stImgInfo.nWidth, stImgInfo.nHeight,
                            objImageProcessCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, RgbOrder);
                        Marshal.FreeHGlobal(pConvertBuf);
                        ErrorHelper.CheckDxErrorCode(nStatus, "DxImageImprovmentEx");
                    }
                }
            }
        }

        /// <summary>
        /// Mono image processing
        /// </summary>
        /// <param name="stImgInfo">Image info that will be processed</param>
        /// <param name="pOutputBuf">the buffer that output img</param>
        /// <param name="objCfg">Image Process Configuration </param>
        private void __MonoImgProcess(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            MONO_IMG_PROCESS struDXMonoImgProc = new MONO_IMG_PROCESS();
            CImageProcessConfig objImageProcessCfg = null;
            GX_VALID_BIT_LIST emValidBitOutput = GX_VALID_BIT_LIST.VALID8_BIT;
            // Width times height is unsigned, so this rejects exactly the case where the product
            // is zero.
            if (stImgInfo.nWidth * stImgInfo.nHeight <= 0)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_ERROR, "Buffer length should not be zero");
            }

            objImageProcessCfg = objCfg as CImageProcessConfig;
            // The valid-bit setting is read now because __ConvertToRaw8 needs it before the lock
            // is taken.
            emValidBitOutput = objImageProcessCfg.GetValidBit();
            __CheckHandle();

            IntPtr pDataBuffer = IntPtr.Zero;
            // 8-bit input is processed in place from the caller's buffer; wider formats are first
            // converted into the shared scratch buffer, which then becomes the source.
            if (ImageHelper.IsPixelFormat8((int)m_emPixelFormatEntry))//8bit
            {
                pDataBuffer = stImgInfo.pInputBuffer;
            }
            else
            {
                __ConvertToRaw8(stImgInfo, emValidBitOutput);
                pDataBuffer = m_ptrTempBufferbit8;
            }

            // The mono parameters are read and used under the configuration's mutex so they cannot
            // change halfway through one frame.
            m_objLocker = objImageProcessCfg.GetMutex();
            lock (m_objLocker)
            {
                struDXMonoImgProc = objImageProcessCfg.GetMonoImgProcess();
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(pDataBuffer, pOutputBuf,
                    stImgInfo.nWidth, stImgInfo.nHeight, ref struDXMonoImgProc), "DxMono8ImgProcess");
                // The flip runs on the finished output, which __FlipImagebuffer treats as one byte
                // per pixel because the format is not RGB.
                if (objImageProcessCfg.IsConvertFlip())
                {
                    __FlipImagebuffer(stImgInfo, pOutputBuf);
                }
            }
        }

        /// <summary>
        /// Bayer image processing
        /// </summary>
        /// <param name="stImgInfo">Image info that will be processed</param>
        /// <param name="pOutputBuf">The buffer that output img .when output image color,the buffer need to release by fuction dequeueOutputBuffer </param>
        /// <param name="objCfg">Image Process Configuration </param>
        private void __BayerImgProcess(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            COLOR_IMG_PROCESS struDXColorImgProc = new COLOR_IMG_PROCESS();
            CImageProcessConfig objImageProcessCfg = null;
            GX_VALID_BIT_LIST emValidBitOutput = GX_VALID_BIT_LIST.VALID8_BIT;
            if (stImgInfo.nWidth * stImgInfo.nHeight <= 0)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_ERROR, "Buffer length should not be zero");
            }
            objImageProcessCfg = objCfg as CImageProcessConfig;

            emValidBitOutput = objImageProcessCfg.GetValidBit();

            // The color filter is taken from the pixel format and passed to GetColorImgProcess so
            // the processing parameters match the frame's Bayer arrangement.
            GX_PIXEL_COLOR_FILTER pixelColorFilter = ImageHelper.GetPixelColorFilter(m_emPixelFormatEntry);
            m_objLocker = objImageProcessCfg.GetMutex();
            IntPtr pDataBuffer = IntPtr.Zero;
            // As in the mono path, only non-8-bit input goes through the scratch buffer, and that
            // conversion happens before the lock is taken.
            if (ImageHelper.IsPixelFormat8((int)m_emPixelFormatEntry))//8bit
            {
                pDataBuffer = stImgInfo.pInputBuffer;
            }
            else
            {
                __ConvertToRaw8(stImgInfo, emValidBitOutput);
                pDataBuffer = m_ptrTempBufferbit8;
            }

            lock (m_objLocker)
            {
                // The color parameters are fetched and applied under the configuration's mutex,
                // and this path does not flip afterwards.
                struDXColorImgProc = objImageProcessCfg.GetColorImgProcess(pixelColorFilter);
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(pDataBuffer, pOutputBuf,
                    stImgInfo.nWidth, stImgInfo.nHeight, ref struDXColorImgProc), "DxRaw8ImgProcess");
            }
        }

        /// <summary>
        /// Flip the image
        /// </summary>
        /// <param name="stImgInfo">Image需要处理的信息</param>
        /// <param name="pOutputBuf">输出缓冲区</param>
        private void __FlipImagebuffer(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf)
        {
            // The row length in bytes is width times nValue, where nValue is 3 for RGB-family
            // formats and 1 otherwise.
            UInt32 nSrcBufferSize = stImgInfo.nWidth * stImgInfo.nHeight;

            UInt32 nValue = 1;
            if (ImageHelper.GEV_IS_RGB((UInt32)m_emPixelFormatEntry))
            {
                nValue = 3;
            }

            // Example: width 4, height 3, RGB gives 12 pixels and 36 bytes, and each row is 12
            // bytes.
            UInt32 nTempBufferSize = nSrcBufferSize * nValue;
            byte[] imageTempBuffer = new byte[nTempBufferSize];
            byte[] imageSrcBuffer = new byte[nTempBufferSize];

            // The whole output is copied into a managed array, rows are reordered into a second
            // array, and the result is copied back over the same unmanaged buffer.
            Marshal.Copy(pOutputBuf, imageSrcBuffer, 0, (int)nTempBufferSize);
            UInt32 i = 0;
            // Row i moves to row height-1-i; with height 3 and 12-byte rows, row 0 at offset 0
            // lands at offset (3-0-1)*12 = 24, and the middle row stays put.
            for (i = 0; i < stImgInfo.nHeight; i++)
            {
                System.Buffer.BlockCopy(imageSrcBuffer, (Int32)(i * stImgInfo.nWidth * nValue),
                    imageTempBuffer, (Int32)((stImgInfo.nHeight - i - 1) * stImgInfo.nWidth * nValue), (Int32)(stImgInfo.nWidth * nValue));
            }
            Marshal.Copy(imageTempBuffer, 0, pOutputBuf, (Int32)nTempBufferSize);
        }

        /// <summary>
        /// The image pixel format is converted to 8-bit and convert valid bit to returned processing parameters type
        /// </summary>
        /// <param name="stImgInfo">Image信息</param>
        /// <param name="emValidBits">Image发生器的有效位数</param>
        private void __ConvertToRaw8(GX_IMAGE_INFO stImgInfo, GX_VALID_BIT_LIST emValidBits)
        {
            // The scratch buffer is sized at one byte per pixel, so a zero-area image is rejected
            // before anything is allocated.
            UInt32 nSrcBufferSize = stImgInfo.nWidth * stImgInfo.nHeight;

            if (nSrcBufferSize == 0)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_ERROR, "Buffer length should not be zero");
            }

            int nStatus = 0;
            // The 8-bit target format is derived from the source format and set as the converter's
            // output below.
            GX_PIXEL_FORMAT_ENTRY PixelFormat8bit = ImageHelper.GET_CONVERT_DEST_8BIT_PIXEL_FORMAT(stImgInfo.emSrcFormat);

            // The scratch buffer is grown to at least width times height bytes before the
            // converter writes into it.
            __CalBufferBit8((Int32)nSrcBufferSize);
            nStatus = DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, PixelFormat8bit);
            ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetOutputPixelFormat");

            // The input length is the converter's own size for the source format at this width and
            // height, since wider formats use more than one byte per pixel.
            int nSrcBufferSize8 = 0;
            //Gets the buffer size of the data conversion
            nStatus = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, stImgInfo.emSrcFormat,
                    stImgInfo.nWidth, stImgInfo.nHeight, ref nSrcBufferSize8);
            ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertGetBufferSizeForConversion");

            // The destination capacity passed to the converter is the size it reports for MONO8 at
            // the same width and height.
            int nDstBufferSize8 = 0;
            //Gets the buffer size of the data conversion
            nStatus = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8,
                    stImgInfo.nWidth, stImgInfo.nHeight, ref nDstBufferSize8);
            ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertGetBufferSizeForConversion");

            nStatus = DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits);
            ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvertSetValidBits");

            // The flip flag is false because the mono path flips the processed output afterwards;
            // the result stays in m_ptrTempBufferbit8 for the caller to read right after this
            // returns.
            nStatus = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, stImgInfo.pInputBuffer, nSrcBufferSize8,
                    m_ptrTempBufferbit8, nDstBufferSize8, stImgInfo.emSrcFormat, stImgInfo.nWidth, stImgInfo.nHeight, false);
            ErrorHelper.CheckDxErrorCode(nStatus, "DxImageFormatConvert");
        }

        /// <summary>
        /// Validate Handle
        /// </summary>
        private void __CheckHandle()
        {
            // Checking and creating under one lock ensures concurrent callers create only one
            // convert handle; the native call writes the new handle through the ref field.
            lock (m_objLockerHandle)
            {
                if (IntPtr.Zero == m_hImgFormatConvert)
                {
                    //Convert handle 
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
                }
            }
        }

        /// <summary>
        /// Check whether the pointer is empty
        /// </summary>
        /// <param name="pPoint">Pointer</param>
        private void __PointerValid(IntPtr pPoint)
        {
            // Only a zero pointer is rejected; it reports an invalid parameter rather than a
            // general error.
            if (IntPtr.Zero == pPoint)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_INVALID_PARAMETER,
                    "NULL pointer dereferenced");
            }
        }

        /// <summary>
        /// Check length whether less than zero
        /// </summary>
        /// <param name="i64Length">长度</param>
        private void __LengthValid(Int64 i64Length)
        {
            // Zero and negative lengths are both rejected; a UInt32 size widened to Int64 can only
            // fail here when it is zero.
            if (0 >= i64Length)
            {
                throw new CGalaxyException(GxErrorDefinition.GX_STATUS_INVALID_PARAMETER,
                    "Length should not be zero");
            }
        }

        /// <summary>
        /// Calculation of 8-bit conversion buffer size
        /// </summary>
        /// <param name="imageSize">Image size</param>
        private void __CalBufferBit8(int imageSize)
        {
            // The buffer only grows: for example, after a 1920x1080 frame it holds 2073600 bytes,
            // a later 640x480 frame needing 307200 reuses it, and only a larger frame frees and
            // reallocates it.
            if (m_ptrTempBufferbit8 == IntPtr.Zero)
            {
                m_bufferBit8Size = imageSize;
                m_ptrTempBufferbit8 = Marshal.AllocHGlobal(m_bufferBit8Size);
            }
            else
            {//Reloaded buffer
                if (m_bufferBit8Size < imageSize)
                {
                    m_bufferBit8Size = imageSize;
                    // The old contents are not kept because the converter overwrites the buffer on
                    // every call.
                    Marshal.FreeHGlobal(m_ptrTempBufferbit8);
                    m_ptrTempBufferbit8 = Marshal.AllocHGlobal(m_bufferBit8Size);
                }
            }
        }

        #endregion

        /// <summary>
        /// Processed GX_PIXEL_FORMAT_ENTRY
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY m_emPixelFormatEntry;

        #region private Member

        /// <summary>
        /// Stays zero until __CheckHandle creates it on first use and is destroyed only by the
        /// finalizer.
        /// </summary>
        private IntPtr m_hImgFormatConvert = IntPtr.Zero;
        /// <summary>
        /// Unmanaged scratch space for 8-bit conversion, shared by the mono and Bayer paths;
        /// m_bufferBit8Size holds its allocated byte count.
        /// </summary>
        private IntPtr m_ptrTempBufferbit8 = IntPtr.Zero;
        private int m_bufferBit8Size = 0;
        /// <summary>
        /// Guards only the lazy creation of the convert handle.
        /// </summary>
        private Object m_objLockerHandle = new Object();
        /// <summary>
        /// The initial object is replaced in each processing path by the configuration's mutex
        /// before it is locked.
        /// </summary>
        private Object m_objLocker = new Object();

        #endregion
    }
}
