/*
 * Wraps one native device handle and reaches its features by name through the GxIAPI calls. Each
 * public method other than the constructor runs __CheckHandle before its SDK call, and SDK status
 * codes go through ErrorHelper checks. The typed Get...Feature methods first confirm, through
 * __CheckFeature, that the feature is implemented and has the expected type. They then return a
 * new wrapper built from the same handle value and name. Feature-change callbacks are wrapped in
 * delegates kept in m_dictNativeFeatureCallBack from registration to unregistration, and raw port
 * reads and writes pass through short-lived unmanaged buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// 
    /// CGXFeatureControl class.
    /// 
    /// 功能控制对象。通过派生该对象可以实现对各种相应设备的功能属性的获取和设置。
    ///
    /// </summary>
    internal class CGXFeatureControl : IGXFeatureControl
    {
        /// <summary>
        /// Native device handle given to the constructor; IntPtr.Zero means unusable, and
        /// __CheckHandle throws GX_STATUS_ERROR for it before any SDK call is made. The feature
        /// wrappers created below receive this same pointer value.
        /// </summary>
        protected IntPtr            m_pHandle = IntPtr.Zero;            ///< 设备对象指针

        /// <summary>
        /// Keeps each delegate handed to native code referenced by this object, by the callback
        /// handle the SDK gave it, so the garbage collector cannot reclaim it while the SDK still
        /// holds its function pointer. Each carries its own feature's user parameter and delegate.
        /// </summary>
        private Dictionary<IntPtr, GXFeatureCallBackByString> m_dictNativeFeatureCallBack = new Dictionary<IntPtr, GXFeatureCallBackByString>();   ///< 传给底层的属性回调


        /// <summary>
        /// 构造函数
        /// </summary>
        public CGXFeatureControl(IntPtr pHandle)
        {
            // The handle is stored as given; a zero handle is accepted here and only fails at the
            // first call that runs __CheckHandle.
            m_pHandle = pHandle;
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CGXFeatureControl()
        {
            // Only the managed field is cleared; no SDK call is made here, so nothing native is
            // released by this finalizer.
            m_pHandle = IntPtr.Zero;
        }
       
        /// <summary>
        /// 获取功能属性节点名称列表
        /// </summary>
        /// <param name="listFeatureNameList">节点名称列表</param>
        /// <returns>无</returns>
        public override void GetFeatureNameList(List<string> listFeatureNameList)
        {
            // 检查获取特征名列表指针
            if (listFeatureNameList == null)
            {
                // A null list is rejected before the handle check, so this error is raised even
                // when the handle is also zero.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "param is null");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // The SDK is called twice: the first call passes this zero pointer and reads back a
            // count in nNumNameList, and the buffer for the second call is then sized from that
            // count.
            IntPtr p_arrNameList = IntPtr.Zero;
            uint nNumNameList = 0;

            // 调用API获取特征名列表
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFeatureNameList(m_pHandle, p_arrNameList, ref nNumNameList));

            // 计算分配特征名列表大小
            int memorySize = Marshal.SizeOf(typeof(GX_FEATURE_NAME)) * (int)nNumNameList;

            // 特征名列表为空
            if (memorySize == 0)
            {
                // With a count of zero nothing is allocated and the caller's list is left exactly
                // as it was.
                return;
            }

            // 分配特征名列表内存
            p_arrNameList = Marshal.AllocHGlobal(memorySize);
            if (p_arrNameList == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY, "Memory allocate failed");
            }

            // 调用API获取特征名列表
            int emStatus = GxIAPI.GXGetFeatureNameList(m_pHandle, p_arrNameList, ref nNumNameList);
            if (emStatus != 0)
            {
                // The buffer is freed before the error is raised.
                Marshal.FreeHGlobal(p_arrNameList);
            }
            // On success, the count written back by this second call, not the first, sizes the
            // array and the copy loop below.
            ErrorHelper.CheckGxErrorCode(emStatus);

            // 变量声明
            GX_FEATURE_NAME[] structGetNameList = new GX_FEATURE_NAME[nNumNameList];

            // 将C格式特征名列表装换为C#格式特征名列表
            for (uint i = 0; i < nNumNameList; ++i)
            {
                // Entry i starts i structure sizes past the base, so with a structure size S,
                // entry 2 is read at base + 2S; the base is taken as Int64 so the address
                // arithmetic is done on a 64-bit value.
                IntPtr pNameList = new IntPtr(p_arrNameList.ToInt64() + Marshal.SizeOf(typeof(GX_FEATURE_NAME)) * i);
                structGetNameList[i] = (GX_FEATURE_NAME)Marshal.PtrToStructure(pNameList, typeof(GX_FEATURE_NAME));
                // Names are appended, so a list passed in with entries keeps them and gains the
                // device's names after them.
                listFeatureNameList.Add(structGetNameList[i].strFeatureName);
            }

            // 释放内存
            Marshal.FreeHGlobal(p_arrNameList);

            // The unmanaged buffer has already been freed; the filled list is the only result.
            return;
        }

        /// <summary>
        /// 获取特征类型
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        /// <returns><seealso cref="GX_FEATURE_TYPE">设备特征类型	</seealso>	</returns>
        public override GX_FEATURE_TYPE GetFeatureType(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 变量声明
            GX_FEATURE_TYPE emType = default(GX_FEATURE_TYPE);

            // 调用API获取特征类型
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFeatureType(m_pHandle, strFeatureName, ref emType));

            // emType reaches the caller only when the status check lets execution continue past
            // the SDK call.
            return emType;
        }

        /// <summary>
        /// 判断属性是否实现 
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        public override bool IsImplemented(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 变量声明
            GX_NODE_ACCESS_MODE emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI;

            // 初始化
            emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_UNDEF;

            // 调用API判断属性是否实现
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetNodeAccessMode(m_pHandle, strFeatureName, ref emAccessMode));
            // Only GX_NODE_ACCESS_MODE_NI gives false; any other mode the SDK reports, including
            // UNDEF, RO, WO and RW, counts as implemented.
            if (GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI == emAccessMode)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断属性是否可读
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        public override bool IsReadable(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 变量声明
            GX_NODE_ACCESS_MODE emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI;

            // 初始化
            emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_UNDEF;

            // 调用API判断属性是否只读或可读可写
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetNodeAccessMode(m_pHandle, strFeatureName, ref emAccessMode));
            // RO and RW count as readable; WO, NI and UNDEF fall through to false, so a write-only
            // feature is implemented but not readable.
            if (GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_RO == emAccessMode || GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_RW == emAccessMode)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// 判断属性是否可写
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        public override bool IsWritable(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 变量声明
            GX_NODE_ACCESS_MODE emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI;

            // 初始化
            emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_UNDEF;

            // 调用API判断属性是否只写或可读可写
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetNodeAccessMode(m_pHandle, strFeatureName, ref emAccessMode));
            // WO and RW count as writable; RO, NI and UNDEF give false, so IsReadable and
            // IsWritable are both true only for RW.
            if (GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_WO == emAccessMode || GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_RW == emAccessMode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取整形属性对象
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        /// <returns>Int型属性			</returns>
        public override IIntFeature GetIntFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_INT);

            // Reached only after both checks pass; each call builds a new wrapper from the handle
            // value and the name, so two calls with the same name give two distinct objects.
            CIntFeature objIntFeature = new CIntFeature(m_pHandle, strFeatureName);

            return objIntFeature;
        }

        /// <summary>
        /// 获取浮点型属性对象
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        /// <returns>Float型属性		</returns>
        public override IFloatFeature GetFloatFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_FLOAT);

            // Same pattern for GX_FEATURE_FLOAT: asking here for a feature whose type is int fails
            // in __CheckFeature with GX_STATUS_INVALID_CALL before any object is made.
            CFloatFeature objFloatFeature = new CFloatFeature(m_pHandle, strFeatureName);

            return objFloatFeature;
        }

        /// <summary>
        /// 获取枚举型属性对象
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        /// <returns>enum型属性			</returns>
        public override IEnumFeature GetEnumFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_ENUM);

            // Enum features go through the same two SDK queries, access mode and then type, before
            // the wrapper is created.
            CEnumFeature objEnumFeature = new CEnumFeature(m_pHandle, strFeatureName);

            return objEnumFeature;
        }

        /// <summary>
        /// 获取布尔型属性对象
        /// </summary>
        /// <param name="strFeatureName">特征名</param>
        /// <returns> Bool型属性		</returns>
        public override IBoolFeature GetBoolFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_BOOL);

            // A feature that exists but is not implemented fails with GX_STATUS_NOT_IMPLEMENTED
            // before this line is reached.
            CBoolFeature objBoolFeature = new CBoolFeature(m_pHandle, strFeatureName);

            return objBoolFeature;
        }

        /// <summary>
        /// 获取字符型属性对象
        /// </summary>
        /// <param name="strFeatureName"></param>
        /// <returns>String型属性	</returns>
        public override IStringFeature GetStringFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_STRING);

            // The string wrapper gets the handle and name in the same order as the int, float,
            // enum and bool wrappers.
            CStringFeature objStringFeature = new CStringFeature(m_pHandle, strFeatureName);

            return objStringFeature;
        }

        /// <summary>
        /// 获取命令型属性对象
        /// </summary>
        /// <param name="strFeatureName"></param>
        /// <returns>Command型属性</returns>
        public override ICommandFeature GetCommandFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_COMMAND);

            // Command features are checked against GX_FEATURE_COMMAND exactly like the other
            // types.
            CCommandFeature objCommandFeature = new CCommandFeature(m_pHandle, strFeatureName);

            return objCommandFeature;
        }

        /// <summary>
        /// 获取寄存器属性对象
        /// </summary>
        /// <param name="strFeatureName"></param>
        /// <returns>register型属性	</returns>
        public override IRegisterFeature GetRegisterFeature(string strFeatureName)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 特征的有效性和类型检查。
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_BUFFER);

            // The register wrapper is made for features of type GX_FEATURE_BUFFER, and its
            // constructor takes the name first and the handle second, the reverse of the other
            // wrappers.
            CRegisterFeature objRegisterFeature = new CRegisterFeature(strFeatureName, m_pHandle);

            return objRegisterFeature;
        }

        /// <summary>
        /// 设备属性变化回调接口
        /// </summary>
        /// <param name="objUserParam">用户参数	</param>
        /// <param name="delFeatureNotify">设备属性回调函数</param>
        /// <param name="strFeatureName">特征名</param>
        /// <returns>CGX_FEATURE_CALLBACK_HANDLE	返回回调句柄</returns>
        public override GX_FEATURE_CALLBACK_HANDLE RegisterFeatureCallback(string strFeatureName,
                                        object objUserParam, FeatureDelegate delFeatureNotify)
        {
            // 检查句柄是否有效
            __CheckHandle();

            // 转换指针类型
            GCHandle handle = GCHandle.Alloc(this);
            // __FeatureCallback never reads pUserParam; this registration's delegate carries the
            // caller's user parameter and delegate instead.
            IntPtr p_user_param = GCHandle.ToIntPtr(handle);

            // 声明回调函数
            GXFeatureCallBackByString delNativeFeatureCallBack = new GXFeatureCallBackByString(
                (strName, pUserParam) => __FeatureCallback(strName, objUserParam, delFeatureNotify));

            // 声明属性回调句柄
            IntPtr hFeatureNotify = IntPtr.Zero;

            // 调用API注册属性回调
            int emStatus = GxIAPI.GXRegisterFeatureCallbackByString(m_pHandle, p_user_param, delNativeFeatureCallBack,
                                                                    strFeatureName, ref hFeatureNotify);

            // The GCHandle backs only the user-parameter pointer passed during registration and is
            // released right after the call whatever its status; the lambda carries objUserParam
            // and delFeatureNotify itself.
            handle.Free();

            // If this raises, nothing is kept of this registration.
            ErrorHelper.CheckGxErrorCode(emStatus);

            // Kept until UnregisterFeatureCallback, so the SDK never calls a collected delegate.
            m_dictNativeFeatureCallBack[hFeatureNotify] = delNativeFeatureCallBack;

            // The handle keeps the feature name that UnregisterFeatureCallback passes back.
            return new CGX_FEATURE_CALLBACK_HANDLE(hFeatureNotify, strFeatureName);
        }

        /// <summary>
        /// 反注册设备属性变化回调接口
        /// </summary>
        /// <param name="hCallback">属性回调的句柄	</param>
        public override void UnregisterFeatureCallback(GX_FEATURE_CALLBACK_HANDLE hCallback)
        {
            // 属性回调句柄检查
            if (hCallback == null)
            {
                // 为空
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_FEATURE_CALLBACK_HANDLE object is null");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 属性回调句柄强制类型转换
            CGX_FEATURE_CALLBACK_HANDLE cHandle = (CGX_FEATURE_CALLBACK_HANDLE)hCallback;

            // 调用API反注册属性回调
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterFeatureCallbackByString(m_pHandle, cHandle.GetFeatureName(), cHandle.GetHandle()));
            // Runs only when the SDK call above succeeds; Remove ignores a handle that is not in
            // the dictionary, and once removed the delegate can be collected. An hCallback of
            // another GX_FEATURE_CALLBACK_HANDLE subtype fails at the cast above with
            // InvalidCastException.
            m_dictNativeFeatureCallBack.Remove(cHandle.GetHandle());
            return;
        }

        /// <summary>
        /// 读设备数据
        /// </summary>
        /// <param name="uiAddress">地址	</param>
        /// <param name="buffer">存储数据的缓冲区</param>
        /// <param name="piSize">读取数据的大小</param>
        public override void ReadPort(UInt64 uiAddress, byte[] buffer, UInt32 piSize)
        {
            // A zero size is rejected before the handle check and before any unmanaged memory is
            // allocated.
            if (piSize == 0)
            {
                // 视图读取0个字节，返回参数异常
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Size should not be zero");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // Native格式的数据块指针
            IntPtr pBuffer = Marshal.AllocHGlobal((int)piSize);
            // Nothing was allocated when the pointer is zero, so there is nothing to free before
            // throwing.
            if (pBuffer == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY, "Memory allocate failed");
            }

            // The SDK takes the size as a 64-bit ref value, so the 32-bit request is widened into
            // a local that the SDK can update.
            UInt64 nBufferSize = piSize;

            // 调用API读设备数据
            int emStatus = GxIAPI.GXReadPort(m_pHandle, uiAddress, pBuffer, ref nBufferSize);

            // On failure the unmanaged block is freed before the status check raises, so no block
            // outlives a failed read.
            if (emStatus != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                Marshal.FreeHGlobal(pBuffer);
                ErrorHelper.CheckGxErrorCode(emStatus);
            }

            // The copy length is the count the SDK wrote back, and buffer must hold at least that
            // many bytes from index 0; this assignment changes only the local parameter.
            piSize = (UInt32)nBufferSize;

            // 将native格式的数据块装换为C#格式的数据块
            Marshal.Copy(pBuffer, buffer, 0, (int)piSize);
            // Freed only after the copy, since the copy reads from this block.
            Marshal.FreeHGlobal(pBuffer);

            return;
        }

        /// <summary>
        /// 写设备数据 
        /// </summary>
        /// <param name="uiAddress">地址	</param>
        /// <param name="buffer">存放数据的缓冲区</param>
        /// <param name="piSize">写数据的长度</param>
        public override void WritePort(UInt64 uiAddress, byte[] buffer, UInt32 piSize)
        {
            // Same zero-size rule as ReadPort, checked before the handle and the allocation.
            if (piSize == 0)
            {
                // 视图写0个字节，返回参数异常
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Size should not be zero");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // Native格式的数据块指针
            IntPtr pBuffer = Marshal.AllocHGlobal((int)piSize);
            if (pBuffer == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY, "Memory allocate failed");
            }

            // 将C#格式的数据块转换为native格式的数据块
            Marshal.Copy(buffer, 0, pBuffer, (int)piSize);

            // Widened to 64 bits for the SDK's ref size argument; whatever the SDK writes back is
            // not used after the call.
            UInt64 nBufferSize = piSize;

            // 调用API写设备数据
            int emStatus = GxIAPI.GXWritePort(m_pHandle, uiAddress, pBuffer, ref nBufferSize);
            // Freed before the status check, so the block is released whether the write succeeded
            // or failed.
            Marshal.FreeHGlobal(pBuffer);
            ErrorHelper.CheckGxErrorCode(emStatus);
        }

        /// <summary>
        /// 批量读设备寄存器
        /// </summary>
        /// <param name="arrEntries">寄存器数据列表</param>
        /// <param name="nNumEntries">寄存器数据列表大小</param>
        public override void ReadPortStacked(GX_REGISTER_STACK_ENTRY[] arrEntries, ref UInt32 nNumEntries)
        {
            // 获取寄存器列表指针校验
            if (nNumEntries == 0 || arrEntries == null)
            {
                // Both a null array and a zero count are rejected; the count is not compared with
                // the array's length here.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_REGISTER_STACK_ENTRY object is null or has a size of zero");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 变量声明
            UInt64 nNumEntriesUInt64 = nNumEntries;

            // 调用API批量读设备寄存器
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXReadPortStacked(m_pHandle, arrEntries, ref nNumEntriesUInt64));

            // The count the SDK wrote back is narrowed to 32 bits and returned to the caller
            // through the ref parameter.
            nNumEntries = (UInt32)nNumEntriesUInt64;
        }

        /// <summary>
        /// 批量写设备寄存器
        /// </summary>
        /// <param name="arrEntries">寄存器数据列表	</param>
        /// <param name="nNumEntries">寄存器数据列表大小</param>
        public override void WritePortStacked(GX_REGISTER_STACK_ENTRY[] arrEntries, ref UInt32 nNumEntries)
        {
            // 获取寄存器列表指针校验
            if (nNumEntries == 0 || arrEntries == null)
            {
                // Same validation as ReadPortStacked: null array or zero count gives
                // GX_STATUS_INVALID_PARAMETER.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_REGISTER_STACK_ENTRY object is null or has a size of zero");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 变量声明
            UInt64 nNumEntriesUInt64 = nNumEntries;

            // 调用API批量写设备寄存器
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXWritePortStacked(m_pHandle, arrEntries, ref nNumEntriesUInt64));

            // As in ReadPortStacked, nNumEntries on return holds the count the SDK wrote back.
            nNumEntries = (UInt32)nNumEntriesUInt64;
        }

        /// <summary>
        /// 保存设备属性
        /// </summary>
        public override void FeatureSave(string strFilePath)
        {
            // 存储文件名为空检查
            if (null == strFilePath || strFilePath == "")
            {
                // Null and empty paths are rejected; a path of only spaces is passed on to the
                // SDK.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 调用API保存设备属性
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureSave(m_pHandle, strFilePath));

            return;
        }

        /// <summary>
        /// 加载设备属性
        /// </summary>
        /// <param name="strFilePath">要加载的配置文件的路径和名称	</param>
        public override void FeatureLoad(string strFilePath)
        {
            // 文件路径为空检查
            if (null == strFilePath || strFilePath == "")
            {
                // Same path rule as FeatureSave; the SDK call below passes false as its third
                // argument.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 调用API加载设备属性
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureLoad(m_pHandle, strFilePath, false));

            return;
        }

        /// <summary>
        /// 保存设备属性
        /// </summary>
        public override void FeatureSaveW(string strWFilePath)
        {
            // 存储文件名为空检查
            if (null == strWFilePath || strWFilePath == "")
            {
                // Same validation as FeatureSave, with the path going to GXFeatureSaveW instead.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 调用API保存设备属性
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureSaveW(m_pHandle, strWFilePath));

            return;
        }

        /// <summary>
        /// 加载设备属性
        /// </summary>
        /// <param name="strWFilePath">要加载的配置文件的路径和名称	</param>
        public override void FeatureLoadW(string strWFilePath)
        {
            // 文件路径为空检查
            if (null == strWFilePath || strWFilePath == "")
            {
                // Same as FeatureLoad, through GXFeatureLoadW with the same false third argument.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }

            // 检查句柄是否有效
            __CheckHandle();

            // 调用API加载设备属性
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureLoadW(m_pHandle, strWFilePath, false));

            return;
        }

        /// <summary>
        /// 属性值改变回调函数
        /// </summary>
        /// <param name="strFeatureName">属性名称</param>
        /// <param name="objUserParam">用户参数</param>
        /// <param name="delFeatureNotify">设备属性回调函数</param>
        private static void __FeatureCallback(string strFeatureName, object objUserParam, FeatureDelegate delFeatureNotify)
        {
            // 调用属性值改变回调函数，返回字符型属性值
            if (delFeatureNotify != null)
            {
                // Passes the user parameter given at registration with the name from the SDK;
                // with no delegate the notification is dropped.
                delFeatureNotify(objUserParam, strFeatureName);
            }

        }


        /// <summary>
        /// 检查句柄是否有效
        /// </summary>
        private void __CheckHandle()
        {
            // 检查动态库是否初始化
            ErrorHelper.CheckInit();

            // 检查句柄是否有效
            if (m_pHandle == IntPtr.Zero)
            {
                // CheckInit runs first, so an uninitialized library is reported before a zero
                // handle is.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "NULL pointer dereferenced");
            }
        }

        /// <summary>
        /// 属性参数有效性和类型检查
        /// </summary>
        /// <param name="strFeatureName">属性名</param>
        /// <param name="type">预期类型</param>
        private void __CheckFeature(string strFeatureName, GX_FEATURE_TYPE type)
        {
            // 特征实现检查
            if (!IsImplemented(strFeatureName))
            {
                // Each call costs two SDK queries: IsImplemented, which itself runs __CheckHandle
                // again, and then GetFeatureType.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, string.Format("{0} is unimplemented", strFeatureName));
            }

            // 特征类型检查
            if (GetFeatureType(strFeatureName) != type)
            {
                // For example, GetBoolFeature on an enum feature reaches here with type
                // GX_FEATURE_BOOL, and the message names both the feature and the expected type.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, string.Format("The type of \"{0}\" is not {1}", strFeatureName, type));
            }
        }
    }
}
