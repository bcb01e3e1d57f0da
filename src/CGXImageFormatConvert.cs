/*
 * Wraps one native image-format conversion handle that is created lazily: each method that sends a
 * call to it, other than Dispose, first runs __CheckHandle, which creates the handle under
 * m_objLockerHandle if it is zero. Setters pass a value to the native handle and cache it in a
 * field only after the status check. Most getters return that cache without touching the handle,
 * while GetDstFormat reads the value back from it. Dispose destroys the handle and resets the
 * cache to the constructor defaults, so a later call starts again with a fresh handle.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// <c>CGXImageFormatConvert</c> class.
    /// 
    /// 图像格式转换。
    ///
    /// </summary>
    internal class CGXImageFormatConvert : IGXImageFormatConvert, IDisposable
    {
        /// <summary>
        /// Zero means no native handle exists yet or Dispose has destroyed it; __CheckHandle
        /// creates one on demand.
        /// </summary>
        private IntPtr m_hImgFormatConvert = IntPtr.Zero;            // 格式转换句柄	

        /// <summary>
        /// Destination format passed to the size query in GetBufferSizeForConversion(width, height,
        /// format); set by SetDstFormat and refreshed by GetDstFormat.
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY m_emImgPixelFormatDes;                // 目标格式
        /// <summary>
        /// Cache returned by GetInterpolationType without asking the native handle.
        /// </summary>
        private GX_BAYER_CONVERT_TYPE_LIST m_emBayerConvertType;            // 插值类型
        /// <summary>
        /// Default 0xff (255), the top of the 0 to 255 range that SetAlphaValue accepts.
        /// </summary>
        private UInt64 m_nAlphaValue = 0xff;                                // Alpha值		
        /// <summary>
        /// Pointer value last passed to Set3DCalibParam and returned by Get3DCalibParam; this class
        /// neither allocates nor frees it.
        /// </summary>
        private IntPtr m_pCalibParamBuffer = IntPtr.Zero;                   // 三维显示颜色还原矫正参数
        /// <summary>
        /// Cache returned by GetYStep, written only after SetYStep's native call succeeds.
        /// </summary>
        private double m_dY = 0.0;                                          // y切分值
        /// <summary>
        /// Cache returned by GetValidBits, written only after SetValidBits's native call succeeds.
        /// </summary>
        private GX_VALID_BIT_LIST m_emValidBit;                             // 有效位

        /// <summary>
        /// Guards only the lazy creation in __CheckHandle, so two threads cannot both create a
        /// handle.
        /// </summary>
        private readonly object m_objLockerHandle = new object();            // 句柄同步锁
        /// <summary>
        /// Serializes the locked calls that change the handle's settings, query sizes or convert,
        /// so a size query and the conversion after it see the same settings.
        /// </summary>
        private readonly object m_objLockerInterface = new object();         // 接口同步锁

        /// <summary>
        /// 构造函数
        /// </summary>
        public CGXImageFormatConvert()
        {
            // These are the same defaults Dispose restores.
            m_emImgPixelFormatDes = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            m_emBayerConvertType = GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR;
            m_emValidBit = GX_VALID_BIT_LIST.GX_BIT_0_7;
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CGXImageFormatConvert()
        {
            // 若转换句柄有效则调用API销毁句柄
            Dispose();
        }

        /// <summary>
        /// 资源释放
        /// </summary>
        public void Dispose()
        {
            // Restores the defaults of a new handle, so the getters match the handle that the
            // next call creates.
            m_emImgPixelFormatDes = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            m_emBayerConvertType = GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR;
            m_nAlphaValue = 0xff;
            m_emValidBit = GX_VALID_BIT_LIST.GX_BIT_0_7;
            m_dY = 0.0;
            // Only the stored pointer is cleared; the calibration memory it pointed to is not
            // freed here.
            m_pCalibParamBuffer = IntPtr.Zero;

            // 若转换句柄有效则调用API销毁句柄
            if (IntPtr.Zero != m_hImgFormatConvert)
            {
                // Runs only for a created handle, and the field is zeroed afterwards, so a second
                // Dispose, such as the finalizer after an explicit call, skips the destroy.
                DxImageProc.DxImageFormatConvertDestroy(m_hImgFormatConvert);
                m_hImgFormatConvert = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 设置位图颜色格式
        /// </summary>
        /// <param name="emPixelFormat">要设置成的目标颜色格式	</param>
        public override void SetDstFormat(GX_PIXEL_FORMAT_ENTRY emPixelFormat)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // The cache changes only after CheckDxErrorCode accepts the status, so a rejected
            // format leaves the previous cached value.
            lock (m_objLockerInterface)
            {
                // 设置目标格式
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, emPixelFormat),
                                                        "DxImageFormatConvertSetOutputPixelFormat");
                // 保存属性
                m_emImgPixelFormatDes = emPixelFormat;
            }
        }

        /// <summary>
        /// 获取位图颜色格式
        /// </summary>
        /// <returns>返回目标位图颜色格式</returns>
        public override GX_PIXEL_FORMAT_ENTRY GetDstFormat()
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // Unlike the other getters, this one asks the native handle and overwrites the cache
            // with its answer.
            GX_PIXEL_FORMAT_ENTRY emPixelFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            lock (m_objLockerInterface)
            {
                // 从图像格式转换句柄中获取目标格式并同步到属性中
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetOutputPixelFormat(m_hImgFormatConvert, ref emPixelFormat),
                                                        "DxImageFormatConvertGetOutputPixelFormat");

                m_emImgPixelFormatDes = emPixelFormat;
            }

            // 获取目标格式
            return emPixelFormat;
        }

        /// <summary>
        /// 设置 bayer 图像插值算法
        /// </summary>
        /// <param name="emInterpolationType">插值方法</param>
        public override void SetInterpolationType(GX_BAYER_CONVERT_TYPE_LIST emInterpolationType)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // Same set-then-cache order as SetDstFormat, under the same lock.
            lock (m_objLockerInterface)
            {
                // 设置插值方式
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetInterpolationType(m_hImgFormatConvert, emInterpolationType),
                                                        "DxImageFormatConvertSetInterpolationType");
                // 保存属性
                m_emBayerConvertType = emInterpolationType;
            }
        }

        /// <summary>
        /// 获取Bayer格式插值算法
        /// </summary>
        /// <returns>返回bayer插值算法</returns>
        public override GX_BAYER_CONVERT_TYPE_LIST GetInterpolationType()
        {
            // Returns the cache without creating a handle; before any successful setter it is
            // GX_RAW2RGB_NEIGHBOUR from the constructor.
            return m_emBayerConvertType;
        }

        /// <summary>
        /// 设置转换为RGB32图像的alpha值
        /// </summary>
        /// <param name="ui64AlphaValue">透明度值 ui64AlphaValue[0-255].</param>
        public override void SetAlphaValue(UInt64 ui64AlphaValue)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // 判断透明度的范围
            if (ui64AlphaValue < 0 || ui64AlphaValue > 0xff)
            {
                // The accepted range is 0 to 0xff inclusive: 255 passes and 256 is rejected here,
                // so the later Byte cast never drops bits.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "ui64AlphaValue out of range");
            }

            lock (m_objLockerInterface)
            {
                // 设置alpha值
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetAlphaValue(m_hImgFormatConvert, (Byte)ui64AlphaValue),
                                                        "DxImageFormatConvertSetAlphaValue");
                // 保存属性
                m_nAlphaValue = ui64AlphaValue;
            }
        }

        /// <summary>
        /// 获取转换为RGB32图像的alpha值
        /// </summary>
        /// <returns>返回透明度值ui64AlphaValue[0-255].</returns>
        public override UInt64 GetAlphaValue()
        {
            // 0xff until SetAlphaValue succeeds, and again after Dispose.
            return m_nAlphaValue;
        }

        /// <summary>
        /// 获取转换后的buffer的长度
        /// </summary>
        /// <param name="objSrcImageData">原始图像数据对象	</param>
        /// <returns>返回转换后Buffer的长度</returns>
        public override UInt64 GetBufferSizeForConversion(IBaseData objSrcImageData)
        {
            // 参数检查
            if (objSrcImageData == null)
            {
                // A null data object is rejected before its width, height and format are read.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced");
            }

            // 获取图像Buffer长度
            return GetBufferSizeForConversion(objSrcImageData.GetWidth(), objSrcImageData.GetHeight(), objSrcImageData.GetPixelFormat());
        }

        /// <summary>
        /// 获取转换后的buffer的长度
        /// </summary>
        /// <param name="ui64SrcWidth">原始图像宽度	</param>
        /// <param name="ui64SrcHeight">原始图像高度	</param>
        /// <param name="emSrcFormat">原始图像格式	</param>
        /// <returns>返回转换后Buffer的长度</returns>
        public override UInt64 GetBufferSizeForConversion(UInt64 ui64SrcWidth, UInt64 ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // 变量声明
            int nDstLen = 0;

            // The query passes m_emImgPixelFormatDes with the source width and height, so the
            // result depends on the last destination format that was set or read back.
            lock (m_objLockerInterface)
            {
                // 获取转换后的buffer的大小
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert,
                                                                                         m_emImgPixelFormatDes,
                                                                                         (uint)ui64SrcWidth,
                                                                                         (uint)ui64SrcHeight,
                                                                                         ref nDstLen),
                                                                                         "DxImageFormatConvertGetBufferSizeForConversion");
            }

            // The native length is an int, widened to UInt64 for the caller.
            return (UInt64)nDstLen;
        }

        /// <summary>
        /// 图像格式转换
        /// </summary>
        /// <param name="objSrcImageData">原始图像数据	</param>
        /// <param name="pDstBuffer">输出图像数据内存指针	</param>
        /// <param name="nDstBufferSize">输出图像数据存储空间大小</param>
        /// <param name="bFlip">是否图像翻转 true:flip  false:No flip	</param>
        public override void Convert(IBaseData objSrcImageData, IntPtr pDstBuffer, UInt64 nDstBufferSize, bool bFlip)
        {
            // 参数检查
            if (objSrcImageData == null)
            {
                // Null is checked here because the data object's getters are called on the next
                // line.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid Parameter");
            }

            // Forwards the object's buffer pointer, size and format to the overload below, which
            // does all the remaining checks.
            Convert(objSrcImageData.GetBuffer(),
                    objSrcImageData.GetWidth(),
                    objSrcImageData.GetHeight(),
                    objSrcImageData.GetPixelFormat(),
                    pDstBuffer,
                    nDstBufferSize,
                    bFlip);
        }

        /// <summary>
        /// 图像格式转换
        /// </summary>
        public override void Convert(IntPtr pSrcBuffer, UInt64 ui64SrcWidth, UInt64 ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat,
                        IntPtr pDstBuffer, UInt64 nDstBufferSize, bool bFlip)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // 参数检查
            if (pSrcBuffer == IntPtr.Zero || ui64SrcWidth == 0 || ui64SrcHeight == 0 || pDstBuffer == IntPtr.Zero || nDstBufferSize == 0)
            {
                // These checks run after __CheckHandle, so a call rejected here still leaves a
                // created handle behind.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid Parameter");
            }

            // Filled with the source length that DxImageFormatConvert takes alongside the
            // destination size.
            int nSrcLen = 0;

            // The size query here passes emSrcFormat rather than m_emImgPixelFormatDes, and the
            // length it returns goes to DxImageFormatConvert as the source length.
            lock (m_objLockerInterface)
            {
                // 获取原始图像buffer的大小
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert,
                                                                                         emSrcFormat,
                                                                                         (uint)ui64SrcWidth,
                                                                                         (uint)ui64SrcHeight,
                                                                                         ref nSrcLen),
                                                                                         "DxImageFormatConvertGetBufferSizeForConversion");
                // 图像转换
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert,
                                                                     pSrcBuffer,
                                                                     nSrcLen,
                                                                     pDstBuffer,
                                                                     (int)nDstBufferSize,
                                                                     emSrcFormat,
                                                                     (uint)ui64SrcWidth,
                                                                     (uint)ui64SrcHeight, bFlip), "DxImageFormatConvert");
            }
        }

        /// <summary>
        /// 设置三维显示颜色反色矫正参数
        /// </summary>
        /// <param name="pCalibParamBuffer">矫正参数内存指针</param>
        /// <param name="nBufferSize">矫正参数内存大小</param>
        public override void Set3DCalibParam(IntPtr pCalibParamBuffer, int nBufferSize)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // 参数检查
            if (pCalibParamBuffer == IntPtr.Zero || nBufferSize < 0)
            {
                // Only a zero pointer or a negative size is rejected; a size of 0 is passed on to
                // the native call.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "DX_PARAMETER_OUT_OF_BOUND");
            }

            // 设置Raw16校正参数
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSet3DCalibParam(m_hImgFormatConvert,
                                                                                pCalibParamBuffer,
                                                                                nBufferSize), "DxImageFormatConvertSet3DCalibParam");
            // Stored only after the native call accepts the parameters; Get3DCalibParam returns
            // this same pointer value.
            m_pCalibParamBuffer = pCalibParamBuffer;
        }

        /// <summary>
        /// 获取三维显示颜色反色矫正参数
        /// </summary>
        /// <returns>返回校正参数内存指针</returns>
        public override IntPtr Get3DCalibParam()
        {
            // IntPtr.Zero until Set3DCalibParam succeeds, and again after Dispose.
            return m_pCalibParamBuffer;
        }

        /// <summary>
        /// 设置Raw16用于插值切分的Y轴的值
        /// </summary>
        /// <param name="dY">Y轴的值</param>
        public override void SetYStep(double dY)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // 用于插值切分的Y轴值属性设置
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetYStep(m_hImgFormatConvert, dY), "DxImageFormatConvertSetYStep");
            // Cached only after the native call's status is accepted.
            m_dY = dY;
        }

        /// <summary>
        /// 获取Raw16用于插值切分的Y轴的值
        /// </summary>
        /// <returns>返回Y轴的值</returns>
        public override double GetYStep()
        {
            // 0.0 until SetYStep succeeds, and again after Dispose.
            return m_dY;
        }

        /// <summary>
        /// 设置Raw图像格式采图位数
        /// </summary>
        /// <param name="emValidBits">属性值</param>
        public override void SetValidBits(GX_VALID_BIT_LIST emValidBits)
        {
            // 检查转换句柄是否存在，若不存在则创建
            __CheckHandle();

            // Same set-then-cache order as the other locked setters.
            lock (m_objLockerInterface)
            {
                // 设置有效位
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits),
                                                        "DxImageFormatConvertSetValidBits");
                // 保存属性
                m_emValidBit = emValidBits;
            }

        }

        /// <summary>
        /// 获取Raw图像格式时有效的采图位
        /// </summary>
        /// <returns>返回Raw图像格式采图位值</returns>
        public override GX_VALID_BIT_LIST GetValidBits()
        {
            // GX_BIT_0_7 until SetValidBits succeeds, and again after Dispose.
            return m_emValidBit;
        }

        /// <summary>
        /// 检查图像格式转换句柄
        /// </summary>
        private void __CheckHandle()
        {
            // The zero check and the creation both happen inside the lock, so a thread that waited
            // here sees the created handle and skips creation.
            lock (m_objLockerHandle)
            {
                // 若图像格式转换句柄不存在，则新建图像格式转换句柄
                if (IntPtr.Zero == m_hImgFormatConvert)
                {
                    // The native call writes the new handle straight into the field through ref; a
                    // failing status is raised from whichever public method called here.
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
                }
            }
        }
    }
}
