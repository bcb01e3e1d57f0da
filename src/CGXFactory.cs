/*
 * Manages the camera library's lifetime and device discovery as a process-wide singleton. It wraps
 * native GxIAPI calls and turns their status codes into exceptions through ErrorHelper. Init must
 * succeed before the other public calls, which check the flag through __CheckInit. Each
 * enumeration call, under m_objLockManager, clears three shared caches, runs the native
 * enumeration, then walks every interface to build interface objects and the device infos under
 * them, and copies those infos into the caller's list. The OpenDeviceBy methods match against that
 * cache (IP also works without a match), open a native handle, wrap it with its parent interface
 * and record it in the opened-device list, which Uninit closes before releasing the library.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;

namespace GxIAPINET
{
    #region class CGXFactory
    internal class CGXFactory : IGXFactory  //整个设备库的管理类，控制初始化，提供打开设备等公共功能接口
    {
        // Methods
        public CGXFactory()
        {
        }

        ~CGXFactory()     //析构函数
        {
        }
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists. The
        /// inner test stops two threads that both passed the outer test from each creating an
        /// instance.
        /// </summary>
        public static CGXFactory GetInstance()      //单例模式，双重检查加锁创建实例
        {
            if (ms_objCGXFactory == null)
            {
                lock (ms_objLocker)
                {
                    if (ms_objCGXFactory == null)
                    {
                        ms_objCGXFactory = new CGXFactory();
                    }
                }
            }
            return ms_objCGXFactory;
        }

        public bool IsInit() //判断是不是成功初始化，是就true
        {
            return m_bIsInit;
        }

        /// <summary>
        /// Calling it again after success does nothing. If GXInitLib fails, the exception is thrown
        /// before the flag is set, so Init can be retried.
        /// </summary>
        public override void Init() //初始化函数，调用完成后置位初始化标志，失败时抛出异常
        {
            if (!m_bIsInit)
            {
                //检查返回的状态码，失败时抛出异常
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXInitLib());
                m_bIsInit = true;               
            }
        }

        /// <summary>
        /// Order matters here: open devices are closed first, while their handles and interface
        /// objects are still valid. Then the caches are dropped, and only then is the native
        /// library closed. If GXCloseLib fails, the exception leaves m_bIsInit true even though the
        /// caches are already empty.
        /// </summary>
        public override void Uninit()      //反初始化函数，调用之后清除初始化标志位
        {
            if (m_bIsInit)
            {
                //关闭所有设备
                __CloseAllDevice();
                lock (m_objLockManager)
                {
                    //释放掉设备，接口，以及设备信息的链表
                    m_listGxDeviceInfo.Clear();
                    m_listGXInterface.Clear();
                    m_listGXInterfaceInfo.Clear();
                }

                ErrorHelper.CheckGxErrorCode(GxIAPI.GXCloseLib());                  //同init函数，调了错误处理

                m_bIsInit = false;
            }
        }

        /// <summary>
        /// Forwards the value unchanged to the native library; any status other than success
        /// becomes a CGalaxyException.
        /// </summary>
        public override void SetLogType(uint emLogType)    //设置log类型
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetLogType(emLogType));
        }

        /// <summary>
        /// The native call writes the current log type straight into the caller's variable through
        /// the ref parameter.
        /// </summary>
        public override void GetLogType(ref uint emLogType)//获取log类型
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetLogType(ref emLogType));
        }

        /// <summary>
        /// The caller must pass a non-null, empty list; a list that already has entries is rejected
        /// with the same invalid-parameter status as null. On return the list holds the same
        /// device-info objects that are cached for the OpenDeviceBy methods.
        /// </summary>
        public override void UpdateDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo)
        {
           // 1.更新设备列表
           // 2.获取设备列表内容对象（List<CGXDeviceInfo>）

            __CheckInit();
            if (listDeviceInfo == null || listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "listDeviceInfo is null");
            }
            //确保线程的安全性，上锁，我们枚举的时候就不给你做别的事
            lock (m_objLockManager)
            {
                //清除之前的东西
                m_listGxDeviceInfo.Clear(); 
                m_listGXInterfaceInfo.Clear();
                m_listGXInterface.Clear();                                 

                uint ui32DeviceNum = 0;
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXUpdateDeviceList(ref ui32DeviceNum, nTimeout));    //枚举设备，输出ui32DeviceNum(设备数目)

                // With zero devices found, the method returns with all three caches empty, so
                // GetInterface and GetAllInterfaceInfo also report nothing until the next
                // successful enumeration.
                if (ui32DeviceNum < 1) //没有设备
                {
                    return;
                }
                // Builds the interfaces first, because device infos are collected per interface
                // and linked back to it; the second call only copies the result out.
                __UpdateInterface(); //枚举接口                 
                __UpdateDeviceInfo(ref listDeviceInfo); //获取设备信息
            }
        }

        /// <summary>
        /// Same flow as UpdateDeviceList, but the native enumeration is GXUpdateAllDeviceList; the
        /// caches are rebuilt the same way afterwards.
        /// </summary>
        public override void UpdateAllDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo)
        {
            // 1.更新所有设备列表
            // 2.获取设备列表内容对象（List<CGXDeviceInfo>）

            __CheckInit();
            if (listDeviceInfo == null || listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "Invalid param");
            }
            lock (m_objLockManager)
            {
                m_listGxDeviceInfo.Clear();
                m_listGXInterfaceInfo.Clear();
                m_listGXInterface.Clear();                                

                uint ui32DeviceNum = 0;
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXUpdateAllDeviceList(ref ui32DeviceNum, nTimeout));

                if (ui32DeviceNum < 1)
                {
                    return;
                }             
                __UpdateInterface();                    
                __UpdateDeviceInfo(ref listDeviceInfo);
            }
        }

        /// <summary>
        /// Pass-through to the native action command. Only Init is required; no enumeration or open
        /// device is needed. pNumResults is passed by ref, so the native call can read it and
        /// update it, and pResults is a caller-owned buffer given as a raw pointer.
        /// </summary>
        public override void GigEIssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, IntPtr pResults)
        {
            // 1.GigE广播或者组播设备执行动作

            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEIssueActionCommand(
                deviceKey,
                groupKey,
                groupMask,
                pBroadcastAddress,
                pSpecialAddress,
                timeoutMs,
                ref pNumResults,
                pResults));
        }

        /// <summary>
        /// Same as GigEIssueActionCommand, plus actiontimeNs, which is passed to the native call
        /// unchanged.
        /// </summary>
        public override void GigEIssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actiontimeNs, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, IntPtr pResults)
        {
            // 1.GigE广播或者组播设备定时执行动作

            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEIssueScheduledActionCommand(
                deviceKey,
                groupKey,
                groupMask,
                actiontimeNs,
                pBroadcastAddress,
                pSpecialAddress,
                timeoutMs,
                ref pNumResults,
                pResults));
        }

        /// <summary>
        /// Unlike the MAC, SN and UserID variants, this opens the native device before looking in
        /// the cache. An IP that the last enumeration did not see can therefore still be opened;
        /// its info is then read from the device itself.
        /// </summary>
        public override IGXDevice OpenDeviceByIP(string strIP, GX_ACCESS_MODE emAccessMode)
        {
            // 1.根据ip打开设备

            __CheckInit();
            if (string.IsNullOrEmpty(strIP))
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "IP is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice objCGXDevice = null;
                CGXInterface pCGXInterface = null;
                IntPtr hInterfaceHandle = IntPtr.Zero;

                IntPtr hDeviceHandle = IntPtr.Zero;
                GX_OPEN_PARAM stOpenParam = new GX_OPEN_PARAM();
                stOpenParam.accessMode = emAccessMode;
                stOpenParam.openMode = GX_OPEN_MODE.GX_OPEN_IP;
                stOpenParam.pszContent = strIP;
                // If the open fails, the exception leaves before anything is tracked, so no handle
                // needs releasing on this path.
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref stOpenParam, ref hDeviceHandle));

                foreach (CGXDeviceInfo objDeviceInfo in m_listGxDeviceInfo)
                {
                    // Exact string comparison, so the IP must be written exactly as the cached
                    // device info reports it.
                    if (objDeviceInfo.GetIP() == strIP)
                    {
                        //找接口对象
                        hInterfaceHandle = __GetInterfaceHandle(hDeviceHandle);

                        // The loop does not stop at a match, so if several interfaces had the same
                        // handle the last one would win. If none matches, the device is wrapped
                        // with a null interface.
                        foreach (CGXInterface pInterface in m_listGXInterface)
                        {
                            if (hInterfaceHandle == pInterface.GetHandle())
                            {
                                pCGXInterface = pInterface;
                            }
                        }

                        // 创建一个设备
                        objCGXDevice = new CGXDevice(hDeviceHandle, pCGXInterface, objDeviceInfo);
                        m_listGxDeviceOpened.Add(objCGXDevice);

                        return objCGXDevice;
                    }
                }

                //强制IP的设备列表枚举不到（或在枚举前手动掉电启动），需手动添加设备枚举信息返回
                GEV_DEVICE_INFO_INTERNAL stDeviceInfo = new GEV_DEVICE_INFO_INTERNAL();
                GX_FULL_DEVICE_INFO bFullDeviceInfo = new GX_FULL_DEVICE_INFO();

                // Past this point the handle is open but not yet in m_listGxDeviceOpened, so
                // neither Uninit nor __CloseAllDevice would reach it.
                try
                {
                    __UpdateDeviceInfo(hDeviceHandle, ref stDeviceInfo, emAccessMode);
                }
                catch (System.Exception)
                {
                    // The device was opened above but is not tracked yet, so it is closed here.
                    GxIAPI.GXCloseDevice(hDeviceHandle);
                    throw;
                }

                // 创建一个设备
                CGXDeviceInfo objCGXDeviceInfo = new CGXDeviceInfo(bFullDeviceInfo);
                objCGXDeviceInfo.SetDeviceInfo(stDeviceInfo);

                // No interface object is attached here, because this device was not found in the
                // enumerated caches.
                objCGXDevice = new CGXDevice(hDeviceHandle, null, objCGXDeviceInfo);
                m_listGxDeviceOpened.Add(objCGXDevice);

                return objCGXDevice;
            }
        }

        /// <summary>
        /// Opens only a device that the last enumeration recorded. With no exact MAC match the
        /// method returns null and no native open is attempted. Only the first match is opened,
        /// because of the break.
        /// </summary>
        public override IGXDevice OpenDeviceByMAC(string strMAC, GX_ACCESS_MODE emAccessMode)
        {
            // 1.根据mac打开设备

            __CheckInit();
            if (string.IsNullOrEmpty(strMAC))
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "MAC is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice objCGXDevice = null;

                foreach (IGXDeviceInfo objDeviceInfo in m_listGxDeviceInfo)
                {
                    if (objDeviceInfo.GetMAC() == strMAC)
                    {
                        IntPtr hDeviceHandle = IntPtr.Zero;
                        GX_OPEN_PARAM stOpenParam = new GX_OPEN_PARAM();
                        stOpenParam.accessMode = emAccessMode;
                        stOpenParam.openMode = GX_OPEN_MODE.GX_OPEN_MAC;
                        stOpenParam.pszContent = strMAC;
                        // A failed open throws here, before the device is added to the opened
                        // list.
                        ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref stOpenParam, ref hDeviceHandle));

                        IntPtr hInterfaceHandle = IntPtr.Zero;
                        CGXInterface pCGXInterface = null;
                        //找接口对象
                        hInterfaceHandle = __GetInterfaceHandle(hDeviceHandle);

                        foreach (CGXInterface pInterface in m_listGXInterface)
                        {
                            if (hInterfaceHandle == pInterface.GetHandle())
                            {
                                pCGXInterface = pInterface;
                            }
                        }

                        // 创建一个设备
                        objCGXDevice = new CGXDevice(hDeviceHandle, pCGXInterface, objDeviceInfo);
                        m_listGxDeviceOpened.Add(objCGXDevice);

                        break;
                    }
                }

                return objCGXDevice;
            }
        }

        /// <summary>
        /// Same flow as OpenDeviceByMAC, matching on serial number: it returns null when the cache
        /// has no exact match and opens only the first match.
        /// </summary>
        public override IGXDevice OpenDeviceBySN(string strSN, GX_ACCESS_MODE emAccessMode)
        {
            // 1.根据sn打开设备

            __CheckInit();
            if (string.IsNullOrEmpty(strSN))
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "SN is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice objCGXDevice = null;

                foreach (IGXDeviceInfo objDeviceInfo in m_listGxDeviceInfo)
                {
                    if (objDeviceInfo.GetSN() == strSN)
                    {
                        IntPtr hDeviceHandle = IntPtr.Zero;
                        GX_OPEN_PARAM stOpenParam = new GX_OPEN_PARAM();
                        stOpenParam.accessMode = emAccessMode;
                        stOpenParam.openMode = GX_OPEN_MODE.GX_OPEN_SN;
                        stOpenParam.pszContent = strSN;
                        ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref stOpenParam, ref hDeviceHandle));

                        IntPtr hInterfaceHandle = IntPtr.Zero;
                        CGXInterface pCGXInterface = null;
                        //找接口对象
                        hInterfaceHandle = __GetInterfaceHandle(hDeviceHandle);

                        foreach (CGXInterface pInterface in m_listGXInterface)
                        {
                            if (hInterfaceHandle == pInterface.GetHandle())
                            {
                                pCGXInterface = pInterface;
                            }
                        }

                        // 创建一个设备
                        objCGXDevice = new CGXDevice(hDeviceHandle, pCGXInterface, objDeviceInfo);
                        m_listGxDeviceOpened.Add(objCGXDevice);

                        break;
                    }
                }

                return objCGXDevice;
            }
        }

        /// <summary>
        /// Same flow as OpenDeviceByMAC, matching on the user-defined ID. An unmatched ID returns
        /// null, not an exception.
        /// </summary>
        public override IGXDevice OpenDeviceByUserID(string strUserID, GX_ACCESS_MODE emAccessMode)
        {
            // 1.根据userId打开设备

            __CheckInit();
            if (string.IsNullOrEmpty(strUserID))
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "UserId is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice objCGXDevice = null;

                foreach (IGXDeviceInfo objDeviceInfo in m_listGxDeviceInfo)
                {
                    if (objDeviceInfo.GetUserID() == strUserID)
                    {
                        IntPtr hDeviceHandle = IntPtr.Zero;
                        GX_OPEN_PARAM stOpenParam = new GX_OPEN_PARAM();
                        stOpenParam.accessMode = emAccessMode;
                        stOpenParam.openMode = GX_OPEN_MODE.GX_OPEN_USERID;
                        stOpenParam.pszContent = strUserID;
                        ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref stOpenParam, ref hDeviceHandle));

                        IntPtr hInterfaceHandle = IntPtr.Zero;
                        CGXInterface pCGXInterface = null;
                        //找接口对象
                        hInterfaceHandle = __GetInterfaceHandle(hDeviceHandle);

                        foreach (CGXInterface pInterface in m_listGXInterface)
                        {
                            if (hInterfaceHandle == pInterface.GetHandle())
                            {
                                pCGXInterface = pInterface;
                            }
                        }

                        // 创建一个设备
                        objCGXDevice = new CGXDevice(hDeviceHandle, pCGXInterface, objDeviceInfo);
                        m_listGxDeviceOpened.Add(objCGXDevice);

                        break;
                    }
                }

                return objCGXDevice;
            }
        }

        /// <summary>
        /// Removes the first entry that Equals the given device. Modifying the list inside foreach
        /// is acceptable here only because the loop breaks at once. The lock can be re-entered from
        /// __CloseAllDevice on the same thread.
        /// </summary>
        public void RemoveDevice(IGXDevice objIGXDevice)    //移除设备
        {
            lock (m_objLockManager)
            {
                foreach (IGXDevice objDevice in m_listGxDeviceOpened)
                {
                    if (objDevice.Equals(objIGXDevice))
                    {
                        m_listGxDeviceOpened.Remove(objDevice);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pass-through to the native IP configuration, which addresses the device by MAC string.
        /// It needs Init but not an enumeration, and it does not touch the caches.
        /// </summary>
        public override void GigEIpConfiguration(string strDeviceMacAddress, GX_IP_CONFIGURE_MODE emIpConfigMode,
            string strIpAddress, string strSubnetMask, string strDefaultGateway, string strUserID)
        {
            // 1.ip配置功能，可设置为固定ip、DHCP以及自动获取ip

            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEIpConfiguration(strDeviceMacAddress, emIpConfigMode,
                strIpAddress, strSubnetMask, strDefaultGateway, strUserID));
        }

        /// <summary>
        /// Pass-through that addresses the device by MAC. The cached infos are not refreshed, so a
        /// later enumeration is needed to see the new address in them.
        /// </summary>
        public override void GigEForceIp(string strDeviceMacAddress, string strIpAddress, string strSubnetMask, string strDefaultGateway)
        {
            // 1.实现强制ip的功能，强制设置后可生效ip

            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEForceIp(strDeviceMacAddress, strIpAddress, strSubnetMask, strDefaultGateway));
        }

        /// <summary>
        /// Pass-through that addresses the device by MAC with the chosen reset mode; no
        /// opened-device bookkeeping is changed.
        /// </summary>
        public override void GigEResetDevice(string strDeviceMacAddress, GX_RESET_DEVICE_MODE ui32FeatureInfo)
        {
            // 1.设备复位

            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEResetDevice(strDeviceMacAddress, ui32FeatureInfo));
        }
 

        /// <summary>
        /// Supplies a fresh empty list so the non-empty check in the list overload always passes,
        /// then returns the filled list as an array.
        /// </summary>
        public override IGXDeviceInfo[] UpdateDeviceList(uint nTimeout)   //这个方法，指向的是UpdateDeviceList（内参的）
        {
            List<IGXDeviceInfo> tmpDeviceList = new List<IGXDeviceInfo>();
            UpdateDeviceList(nTimeout, tmpDeviceList);
            return tmpDeviceList.ToArray();                        // 上面的方法填充链表，这里返回的是一个数组
        }

        // 图像格式转换工具
        public override IGXImageFormatConvert CreateImageFormatConvert()
        {
            __CheckInit();
            return new CGXImageFormatConvert();
        }

        // 扩展功能工具
        public override IGXImageSpecialFunction CreateImageSpecialFunction()
        {
            __CheckInit();
            return new CGXImageSpecialFunction();
        }

        /// <summary>
        /// Same rebuild as the other enumerations. nTLType is passed to the native call unchanged
        /// and selects which transport layers are searched.
        /// </summary>
        public override void UpdateAllDeviceListEx(UInt64 nTLType, uint nTimeout, System.Collections.Generic.List<IGXDeviceInfo> listDeviceInfo)        //枚举设备(获取所有传输类型中的设备)
        {                                                                                                                                         
            __CheckInit();
            if (listDeviceInfo == null || listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "Invalid param");
            }
            lock (m_objLockManager)
            {
                m_listGxDeviceInfo.Clear();
                m_listGXInterfaceInfo.Clear();
                m_listGXInterface.Clear();

                uint ui32DeviceNum = 0;
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXUpdateAllDeviceListEx(nTLType, ref ui32DeviceNum, nTimeout));

                if (ui32DeviceNum < 1)
                {
                    return;
                }                              
                __UpdateInterface();
                __UpdateDeviceInfo(ref listDeviceInfo);
            }
        }
        
        /// <summary>
        /// Copies the interface infos cached by the last enumeration; the list stays empty if no
        /// enumeration has run or none found a device. Null and non-empty arguments throw with
        /// distinct messages.
        /// </summary>
        public override void GetAllInterfaceInfo(System.Collections.Generic.List<IGXInterfaceInfo> vectorInterfaceInfo)   //获取所有接口的信息
        {
            __CheckInit();
            if (vectorInterfaceInfo == null)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "Invalid param");
            }
            if (vectorInterfaceInfo.Count != 0)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER), "vectorInterfaceInfo is not empty");
            }
            lock (m_objLockManager)
            {
                vectorInterfaceInfo.AddRange(m_listGXInterfaceInfo);
            }
        }

        /// <summary>
        /// The index is 1-based. With three interfaces, nIndex 1 returns element [0] and nIndex 3
        /// returns element [2], while nIndex 0 or 4 throws out-of-range.
        /// </summary>
        public override IGXInterface GetInterface(uint nIndex)   //获取接口对象
        {
            __CheckInit();
            int iInterfaceCount = 0;
            iInterfaceCount = m_listGXInterface.Count;
            if (nIndex <= 0 || nIndex > iInterfaceCount)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE), "nIndex out of range");
            }
            IGXInterface objIGXInterface = null;
            lock (m_objLockManager)
            {
                objIGXInterface = m_listGXInterface[(int)nIndex - 1];
            }
            return objIGXInterface;
        }

        /// <summary>
        /// Creates a new image-processing instance per call, after the Init check.
        /// </summary>
        public override IGXImageProcess CreateImageProcess()    //图像处理工具
        {
            __CheckInit();
            return new CGXImageProcess();
        }
        // Methods
        private void __UpdateInterface() //枚举接口
        {
            m_listGXInterfaceInfo.Clear();
            m_listGXInterface.Clear();
            m_listGxDeviceInfo.Clear();

            uint ui32InterfaceNum = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceNum(ref ui32InterfaceNum)); //获取接口的数量

            // Native interface numbering is 1-based, hence i + 1 in both calls below.
            for (uint i = 0; i < ui32InterfaceNum; i++)
            {
                GX_INTERFACE_SPECIAL_INFO bInterfaceSpecialInfo = new GX_INTERFACE_SPECIAL_INFO();
                ErrorHelper.CheckGxErrorCode(GxIAPI.GxGetInterfaceSpecialInfo(i + 1, ref bInterfaceSpecialInfo));      // 接口特殊信息

                IntPtr hInterfaceHandle = IntPtr.Zero;
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceHandle(i + 1, ref hInterfaceHandle));              //根据接口的编号，来获取接口句柄，并放入hInterfaceHandle中

                CGXInterfaceInfo objIGXInterfaceInfo = new CGXInterfaceInfo(bInterfaceSpecialInfo);
                m_listGXInterfaceInfo.Add(objIGXInterfaceInfo);                    //上面是index接口的信息，下面是index接口的指针

                CGXInterface pCGXInterface = new CGXInterface(objIGXInterfaceInfo, hInterfaceHandle);
                // Device infos for this interface are gathered before the interface is added, so
                // m_listGxDeviceInfo follows interface order. If this throws, the interface is not
                // added and the enumeration stops.
                __UpdateDeviceInfoByInterface(pCGXInterface,hInterfaceHandle);

                m_listGXInterface.Add(pCGXInterface);                              // 对象接口加入对象链表中                                                                                                 
            }
        }

        /// <summary>
        /// Uses the native two-call pattern. The first call with a zero buffer only reports the
        /// entry count in pSize; the buffer is then sized to hold that many structures and the
        /// second call fills it.
        /// </summary>
        private void __UpdateDeviceInfoByInterface(CGXInterface objInterface, IntPtr pInterface)
        {
            IntPtr pIFDevInfoBuffer = IntPtr.Zero;
            uint pSize = 0;

            int emStatus = 0;
            emStatus = GxIAPI.GXGetDeviceInfoFromInterface(pInterface, pIFDevInfoBuffer, ref pSize);      //根据接口句柄，提取相应的设备信息，放入ppIFDevInfobuffer中，设备的数量放入psize中

            ErrorHelper.CheckGxErrorCode(emStatus);                                                       //判断emStatus，提示相应的错误  
                                                                                                         
            if (pSize > 0)                                                                                // pSize是设备的个数
            {
                // Example: with 3 entries, the buffer is 3 times the marshalled size of
                // GX_FULL_DEVICE_INFO.
                pIFDevInfoBuffer = Marshal.AllocHGlobal((int)(pSize * Marshal.SizeOf(typeof(GX_FULL_DEVICE_INFO))));  //分配空间

                if (pIFDevInfoBuffer == IntPtr.Zero)
                {
                    throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY), "Memory allocate failed");
                }
                emStatus = GxIAPI.GXGetDeviceInfoFromInterface(pInterface, pIFDevInfoBuffer, ref pSize);

                if (emStatus == (int)(GX_STATUS_LIST.GX_STATUS_SUCCESS))
                {
                    GX_FULL_DEVICE_INFO[] aDeviceFullBaseInfo = new GX_FULL_DEVICE_INFO[pSize];
                    for (uint i = 0; i < pSize; i++)                                                             //根据相机数量遍历
                    {
                        // Entry i starts i structure sizes past the buffer start. For i = 2 that
                        // is base + 2 × size; ToInt64 keeps the arithmetic 64-bit.
                        IntPtr ptr = new IntPtr(pIFDevInfoBuffer.ToInt64() + Marshal.SizeOf(typeof(GX_FULL_DEVICE_INFO)) * i);
                        aDeviceFullBaseInfo[i] = (GX_FULL_DEVICE_INFO)Marshal.PtrToStructure(ptr, typeof(GX_FULL_DEVICE_INFO)); // 把零散的设备送到结构体 aDeviceFullBaseInfo 里
                        CGXDeviceInfo objDeviceInfo = new CGXDeviceInfo(aDeviceFullBaseInfo[i]);                               //  信息收集到objDeviceInfo中(deviceIfno类)
                        // Links in both directions: the info knows its interface, and the
                        // interface records the info.
                        objDeviceInfo.SetInterface(objInterface);
                        objInterface.AddUpdateDeviceInfo(objDeviceInfo);           //                      接口的更新
                        m_listGxDeviceInfo.Add(objDeviceInfo);                                 //增加相机的设备链表（设备收集到总链表中）
                    }
                }
            }

            // The buffer is freed whether or not the second call succeeded, and before the status
            // is checked, so a failing status cannot leak it.
            if (pIFDevInfoBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pIFDevInfoBuffer);                                           // 将申请到的东西还给系统，防止内存泄漏
                
            }

            // When pSize was 0 this re-checks the first call's status; otherwise it turns a failed
            // second call into an exception after cleanup.
            ErrorHelper.CheckGxErrorCode(emStatus);                                              //  枚举的错误处理
        }

        // Methods
        private IntPtr __GetInterfaceHandle(IntPtr pDeviceHandle)
        {
            IntPtr hIFaceHandle = IntPtr.Zero;

            if (GxIAPI.GXGetParentInterfaceFromDev(pDeviceHandle, ref hIFaceHandle) != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                return IntPtr.Zero;
            }
            return hIFaceHandle;
        }

        /// <summary>
        /// Copies the references held in the cache, so the caller's list and the cache share the
        /// same info objects.
        /// </summary>
        private void __UpdateDeviceInfo(ref System.Collections.Generic.List<IGXDeviceInfo> listDeviceInfo)      //不直接返回， 返回链表 加的是引用
        {                                                                                                                                                          // 把枚举到的设备信息交给UpdateDeviceList（内部参数传地址）出来
            listDeviceInfo.AddRange(m_listGxDeviceInfo);
        }

        /// <summary>
        /// Builds GigE device info for a device that was opened by IP but was not in the cache. It
        /// reads standard feature names through the local device handle, then the host interface
        /// data through the device handle.
        /// </summary>
        private void __UpdateDeviceInfo(IntPtr pDeviceHandle, ref GEV_DEVICE_INFO_INTERNAL stDeviceInfo, GX_ACCESS_MODE emAccessMode)
        {
            IntPtr pLocalDeviceHandle = IntPtr.Zero;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetLocalDeviceHandleFromDev(pDeviceHandle, ref pLocalDeviceHandle));

            CGXFeatureControl objFeatureControl = new CGXFeatureControl(pLocalDeviceHandle);

            stDeviceInfo.chVendorName = objFeatureControl.GetStringFeature("DeviceVendorName").GetValue();
            stDeviceInfo.chModelName = objFeatureControl.GetStringFeature("DeviceModelName").GetValue();
            stDeviceInfo.chSerialNumber = objFeatureControl.GetStringFeature("DeviceSerialNumber").GetValue();
            stDeviceInfo.chDisplayName = objFeatureControl.GetStringFeature("DeviceDisplayName").GetValue();
            stDeviceInfo.chDeviceID = objFeatureControl.GetStringFeature("DeviceID").GetValue();  
            // User ID is optional: it is read only when the feature exists and is readable, and
            // otherwise the field keeps its default.
            if (objFeatureControl.IsImplemented("DeviceUserID") && objFeatureControl.IsReadable("DeviceUserID"))
            {
                stDeviceInfo.chUserDefinedName = objFeatureControl.GetStringFeature("DeviceUserID").GetValue();
            }

            // These two values are fixed rather than read, because this path is used only for
            // devices opened by IP.
            stDeviceInfo.accessStatus = GX_ACCESS_STATUS.GX_ACCESS_STATUS_UNKNOWN;               // 设备的access status
            stDeviceInfo.emDevType = GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV;                   // 设备的类型
            stDeviceInfo.nMacAddress = (UInt64)objFeatureControl.GetIntFeature("GevDeviceMACAddress").GetValue();
            stDeviceInfo.nCurrentIp = (UInt64)objFeatureControl.GetIntFeature("GevDeviceIPAddress").GetValue();
            stDeviceInfo.nCurrentSubNetMask = (UInt64)objFeatureControl.GetIntFeature("GevDeviceSubnetMask").GetValue();
            stDeviceInfo.nDefaultGateWay = (UInt64)objFeatureControl.GetIntFeature("GevDeviceGateway").GetValue();

            GX_INTERFACE_SPECIAL_INFO objPureInterfaceInfo = new GX_INTERFACE_SPECIAL_INFO();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceInfoByDeviceHandle(pDeviceHandle, ref objPureInterfaceInfo));

            // Only the first entry of each interface array is used.
            stDeviceInfo.nInterfaceIP = objPureInterfaceInfo.ifInfo.stGEVIFInfo.nIp[0];
            stDeviceInfo.nInterfaceSubMask = objPureInterfaceInfo.ifInfo.stGEVIFInfo.nSubNetMask[0];
            stDeviceInfo.nInterfaceGateWay = objPureInterfaceInfo.ifInfo.stGEVIFInfo.nGateWay[0];
            stDeviceInfo.nInterfaceMac = objPureInterfaceInfo.ifInfo.stGEVIFInfo.nMacAddress[0];
            stDeviceInfo.chInterfaceDesc = Encoding.ASCII.GetString(objPureInterfaceInfo.ifInfo.stGEVIFInfo.szDescription).TrimEnd('\0');   // 去掉末尾填充的'\0'
        }

        /// <summary>
        /// The guard used by almost every public method; it throws the not-initialized status
        /// rather than letting native calls run before GXInitLib.
        /// </summary>
        private void __CheckInit()                          //检查是否初始化过了
        {
            if (!m_bIsInit)
            {
                throw new CGalaxyException((int)(GX_STATUS_LIST.GX_STATUS_NOT_INIT_API), "Not init API");
            }
        }

        private void __CloseAllDevice()                         //关闭所有已打开的设备
        {
            lock (m_objLockManager)
            {
                // Each Close call takes its device out of m_listGxDeviceOpened, through
                // RemoveDevice. That re-enters m_objLockManager on the same thread, which a C# lock
                // allows. Exceptions are swallowed so one failing device does not stop the rest
                // from closing, and a device whose Close failed is taken out here, so the loop ends.
                while (m_listGxDeviceOpened.Count > 0)
                {
                    IGXDevice objTmpDevice = m_listGxDeviceOpened[0];
                    try
                    {
                        objTmpDevice.Close();
                    }
                    catch (System.Exception)
                    {
                        m_listGxDeviceOpened.Remove(objTmpDevice);
                    }
                }
                // The loop already leaves the list empty, so this Clear has nothing left to
                // remove.
                m_listGxDeviceOpened.Clear();
            }
        }

        // Fields
        private static CGXFactory ms_objCGXFactory = null;
        /// <summary>
        /// Guards only instance creation; the per-instance caches use m_objLockManager.
        /// </summary>
        private static object ms_objLocker = new object();

        /// <summary>
        /// Set only after GXInitLib succeeds and cleared only after GXCloseLib succeeds.
        /// </summary>
        private bool m_bIsInit = false;
        /// <summary>
        /// Protects all four lists below. It is re-entered on one thread when closing devices calls
        /// RemoveDevice.
        /// </summary>
        private object m_objLockManager = new object();
        /// <summary>
        /// Device infos from the last enumeration, in interface order; the OpenDeviceBy lookups
        /// search this list.
        /// </summary>
        private List<IGXDeviceInfo> m_listGxDeviceInfo = new List<IGXDeviceInfo>();
        /// <summary>
        /// Interface objects from the last enumeration; GetInterface indexes it from 1.
        /// </summary>
        private List<CGXInterface> m_listGXInterface = new List<CGXInterface>();
        /// <summary>
        /// Interface infos in the same order as the interface objects, because each pair is added
        /// in one loop step.
        /// </summary>
        private List<IGXInterfaceInfo> m_listGXInterfaceInfo = new List<IGXInterfaceInfo>();
        /// <summary>
        /// Devices opened through this factory; entries leave through RemoveDevice or
        /// __CloseAllDevice.
        /// </summary>
        private List<IGXDevice> m_listGxDeviceOpened = new List<IGXDevice>();

    }
    #endregion
}
