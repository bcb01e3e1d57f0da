/*
 * Wraps one data stream of an opened device and offers three ways to receive frames: a capture
 * callback, single-shot GetImage calls that allocate a buffer per frame, or a DQBuf/QBuf cycle.
 * Open stores the device handle and obtains the stream handle, which the feature control and
 * payload-size query use. StartGrab fills a pool of CFrameData objects, one per buffer announced
 * to the driver. Each DQBuf takes one object from the pool to wrap a dequeued native buffer, and
 * QBuf puts it back. The pool is guarded by m_queueMutex. Callback mode and the polling calls
 * exclude each other through m_bIsRegCallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace GxIAPINET
{
    class CGXStream : IGXStream
    {
        public CGXStream()
        {
        }

        /// <summary>
        /// The finalizer only zeroes the handle fields; it makes no native stop or close call.
        /// </summary>
        ~CGXStream()
        {
            m_pDeviceHandleDS = IntPtr.Zero;
            m_pDeviceHandleRemote = IntPtr.Zero;
        }

        public void Open(IntPtr pDeviceHandle, UInt32 nStreamID)
        {
            // A second Open while a device handle is stored keeps the first handle and stream;
            // after Close the field is zero and Open runs again.
            if (m_pDeviceHandleRemote != IntPtr.Zero)
            {
                return;
            }
            m_pDeviceHandleRemote = pDeviceHandle;
            // The native call receives nStreamID + 1, so stream 0 is requested as index 1.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetDataStreamHandleFromDev(m_pDeviceHandleRemote, nStreamID + 1, ref m_pDeviceHandleDS));

            m_objFeatureControl = new CGXFeatureControl(m_pDeviceHandleDS);

            // This single CFrameData is shared by every capture callback and is overwritten by
            // each frame.
            m_frameData = new CFrameData();
        }

        public override void StartGrab()
        {
            if (m_bIsStartGrab)
            {
                return;
            }

            __CheckInit();

            // Clears the shared callback frame object before the native start.
            m_frameData.Destroy();

            // The flag is set and the pool filled only after the native start succeeds; if
            // GXStartGrab raises, nothing is queued and the stream still counts as stopped.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXStartGrab(m_pDeviceHandleDS));
            m_bIsStartGrab = true;

            __PrepareImgData();
        }

        public override void StopGrab()
        {
            // Close calls StopGrab, so Close on a stream whose handles are already zero throws
            // from this check.
            __CheckInit();

            if (!m_bIsStartGrab)
            {
                return;
            }

            // A failed stop raises here, so the pool and the grab flag stay as they are.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXStopGrab(m_pDeviceHandleDS));

            lock (m_queueMutex)
            {
                // Emptying the pool means the next StartGrab rebuilds it from the current
                // announced count; once the flag below is false, QBuf is rejected.
                m_queueImgData.Clear();
            }

            m_bIsStartGrab = false;
        }

        public override void RegisterCaptureCallback(object objUserParam, CaptureDelegate delCaptureFun)
        {
            __CheckInit();

            GCHandle objHandle = GCHandle.Alloc(this);
            IntPtr pUserParam = GCHandle.ToIntPtr(objHandle);
            // The delegate is kept in a field so the garbage collector does not reclaim it while
            // native code still holds the callback.
            m_CallBackDelegate = new GXCaptureCallBack(__CaptureCallback);
            Int32 emRet = GxIAPI.GXRegisterCaptureCallback(m_pDeviceHandleRemote, pUserParam, m_CallBackDelegate);
            objHandle.Free();
            // The GCHandle is freed before the result is checked, so it is released on failure
            // too; the flag, user parameter and user delegate are stored only on success.
            ErrorHelper.CheckGxErrorCode(emRet);

            // While this is true, GetImage, DQBuf and QBuf throw, and StartGrab builds no pool.
            m_bIsRegCallback = true;
            m_objUserParam = objUserParam;
            m_CallBackDelegateUser = delCaptureFun;
        }

        public override void UnregisterCaptureCallback()
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterCaptureCallback(m_pDeviceHandleRemote));

            // Only the flag is cleared; the stored user parameter and delegate stay in their
            // fields.
            m_bIsRegCallback = false;
        }

        public override IImageData GetImage(UInt32 nTimeout)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "Can't call GetImage after register capture callback");
            }

            // Each call allocates a fresh unmanaged buffer the size of one frame's payload, which
            // is handed to CImageData inside frameData on success.
            UInt64 nPayloadSizePreFrame = GetPayloadSize();

            GX_FRAME_DATA frameData = new GX_FRAME_DATA();
            frameData.pImgBuf = Marshal.AllocHGlobal((Int32)nPayloadSizePreFrame);
            if (frameData.pImgBuf == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY,
                                                        "Failed to allocate memory");
            }
            Int32 emRet = GxIAPI.GXGetImage(m_pDeviceHandleRemote, ref frameData, nTimeout);

            if (emRet != (Int32)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                //如果接图失败，内部只释放了Function内部申请的Buffer，但是由于就没有接到图，所以也需要释放，否则会内存泄露
                Marshal.FreeHGlobal(frameData.pImgBuf); //释放在这之前为pImgBuf分配的内存
                frameData.pImgBuf = IntPtr.Zero;
                //检查取图函数的返回值
                ErrorHelper.CheckGxErrorCode(emRet);
            }
            return new CImageData(frameData);
        }

        /// <summary>
        /// Behaves like GetImage, except that a failed native grab frees the buffer and returns
        /// null instead of throwing; callback mode and allocation failure still throw.
        /// </summary>
        public override IImageData GetImageNoThrow(UInt32 nTimeout)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "Can't call GetImage after register capture callback");
            }

            UInt64 nPayloadSizePreFrame = GetPayloadSize();

            GX_FRAME_DATA frameData = new GX_FRAME_DATA();
            frameData.pImgBuf = Marshal.AllocHGlobal((Int32)nPayloadSizePreFrame);
            if (frameData.pImgBuf == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY,
                                                        "Failed to allocate memory");
            }
            Int32 emRet = GxIAPI.GXGetImage(m_pDeviceHandleRemote, ref frameData, nTimeout);

            if (emRet != (Int32)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                Marshal.FreeHGlobal(frameData.pImgBuf); //释放在这之前为pImgBuf分配的内存
                frameData.pImgBuf = IntPtr.Zero;
                return null;
            }
            return new CImageData(frameData);
        }

        public override IFrameData DQBuf(UInt32 nTimeout)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "Can't call DQBuf after register capture callback");
            }

            // The pool exists only after StartGrab, so dequeueing before it has no object to wrap
            // the buffer.
            if (!m_bIsStartGrab)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "Can't call DQBuf before start grab");
            }

            return __DQBuf(nTimeout);
        }

        public override void QBuf(IFrameData frameData)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "Can't call QBuf after register capture callback");
            }

            if (!m_bIsStartGrab)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "Can't call QBuf before start grab");
            }

            // frameData must be a CFrameData, such as one returned by DQBuf; any other IFrameData
            // implementation fails this cast.
            CFrameData objFrameData = (CFrameData)frameData;

            IntPtr pFrameBuffer = objFrameData.GetFrameBuffer();

            if (pFrameBuffer == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR,
                                                                         "Invalid buffer Id");
            }
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXQBuf(m_pDeviceHandleRemote, pFrameBuffer));

            // Destroy and the re-enqueue happen only after the driver accepted the buffer, so the
            // pool count tracks the buffers that can be dequeued again.
            objFrameData.Destroy();

            lock (m_queueMutex)
            {
                m_queueImgData.Enqueue(objFrameData);
            }
        }

        public override IGXFeatureControl GetFeatureControl()
        {
            __CheckInit();
            return m_objFeatureControl;
        }

        public override void FlushQueue()
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFlushQueue(m_pDeviceHandleRemote));
        }

        public Boolean IsClosed()
        {
            return m_pDeviceHandleRemote == IntPtr.Zero;
        }

        public override void Close()
        {
            StopGrab();
            // Zeroing both handles makes IsClosed true and every later call fail __CheckInit;
            // neither handle is passed to a native close here.
            m_frameData.Destroy();
            m_pDeviceHandleDS = IntPtr.Zero;
            m_pDeviceHandleRemote = IntPtr.Zero;
        }

        public override void SetAcqusitionBufferNumber(UInt64 nBufferNum)
        {
            __CheckInit();

            // Zero is rejected before the acquisition check.
            if (nBufferNum == 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "The parameter Invalid");
            }

            // The count can only change while stopped, because StartGrab sizes the pool from
            // StreamAnnouncedBufferCount.
            if (m_bIsStartGrab)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                    "Can't set acqusition buffer number when acqusition");
            }

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetAcqusitionBufferNumber(m_pDeviceHandleRemote, nBufferNum));
        }

        public override UInt32 GetOptimalPacketSize()
        {
            __CheckInit();

            UInt32 nPackSize = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetOptimalPacketSize(m_pDeviceHandleRemote, ref nPackSize));

            return nPackSize;
        }

        public override UInt64 GetPayloadSize()
        {
            __CheckInit();
            UInt32 nPayloadSize = 0;
            // The payload size is read from the stream handle as a UInt32 and widened to the
            // UInt64 return value.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetPayLoadSize(m_pDeviceHandleDS, ref nPayloadSize));
            return nPayloadSize;
        }

        public override void RegisterBuffer(IntPtr pBuffer, UInt32 pBufferSize, IntPtr pUserParam)
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXRegisterBuffer(m_pDeviceHandleRemote, pBuffer, pBufferSize, pUserParam));
        }

        public override void UnRegisterBuffer(IntPtr pBuffer)
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnRegisterBuffer(m_pDeviceHandleRemote, pBuffer));
        }

        /// <summary>
        /// Runs when native code delivers a frame; it writes into the shared m_frameData and passes
        /// that same object to the user delegate every time.
        /// </summary>
        private void __CaptureCallback(ref GX_FRAME_CALLBACK_PARAM pFrameData)
        {
            m_frameData.SetStFrameData(pFrameData);

            m_CallBackDelegateUser(m_objUserParam, m_frameData);
        }

        private void __PrepareImgData()
        {
            // Callback mode delivers frames through m_frameData, so no pool is needed.
            if (m_bIsRegCallback)
            {
                return;
            }

            // A separate feature control reads how many buffers the driver announced; one pool
            // object is queued per buffer.
            CGXFeatureControl objCGXFt = new CGXFeatureControl(m_pDeviceHandleDS);
            Int64 nAnnouncedBufferNum = objCGXFt.GetIntFeature("StreamAnnouncedBufferCount").GetValue();

            lock (m_queueMutex)
            {
                for (Int64 i = 0; i < nAnnouncedBufferNum; ++i)
                {
                    m_queueImgData.Enqueue(new CFrameData());
                }
            }
        }

        private IFrameData __DQBuf(UInt32 nTimeout)
        {
            CFrameData objCFrameData = null;

            lock (m_queueMutex)
            {
                // The empty check comes before the native dequeue, so no driver buffer is taken
                // without an object to wrap it; with 5 announced buffers, 5 DQBuf calls without
                // QBuf leave the pool empty and the 6th throws here.
                if (m_queueImgData.Count == 0)
                {
                    throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INSUFFICIENT_MEMORY,
                                               "ImgData queue length is 0");
                }
            }

            //调用接口DQBuf将图像数据取出来
            IntPtr pFrameBuffer = IntPtr.Zero;

            // The lock is not held during the wait, so other threads can use the queue while this
            // blocks for up to nTimeout.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXDQBuf(m_pDeviceHandleRemote, ref pFrameBuffer, nTimeout));

            lock (m_queueMutex)
            {
                objCFrameData = m_queueImgData.Dequeue();
            }


            GX_FRAME_BUFFER stFrameBuffer = new GX_FRAME_BUFFER();

            // The frame header is copied out of native memory, and the pointer is kept as well so
            // QBuf can return the same buffer to the driver.
            stFrameBuffer = (GX_FRAME_BUFFER)Marshal.PtrToStructure(pFrameBuffer, typeof(GX_FRAME_BUFFER));

            objCFrameData.SetDQBufFrameData(pFrameBuffer, stFrameBuffer);

            return objCFrameData;
        }

        private void __CheckInit()
        {
            // The library-wide initialization check comes first, then this stream's two handles.
            ErrorHelper.CheckInit();

            if ((m_pDeviceHandleDS == IntPtr.Zero)
                || (m_pDeviceHandleRemote == IntPtr.Zero))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL,
                                            "NULL pointer dereferenced");
            }
        }


        private const string CMD_START_CAPTURE = "AcquisitionStart";
        private const string CMD_STOP_CAPTURE = "AcquisitionStop";

        /// <summary>
        /// Device handle from Open, used for most native calls; the stream handle below serves the
        /// payload-size query and feature control.
        /// </summary>
        private IntPtr m_pDeviceHandleRemote = IntPtr.Zero;
        private IntPtr m_pDeviceHandleDS = IntPtr.Zero;
        private object m_objUserParam;
        private CaptureDelegate m_CallBackDelegateUser;
        private GXCaptureCallBack m_CallBackDelegate;
        private Boolean m_bIsRegCallback = false;
        private Boolean m_bIsStartGrab = false;
        private Boolean m_bIsRegisterImageGrabEvent = false;
        private CFrameData m_frameData;
        private CGXFeatureControl m_objFeatureControl;
        /// <summary>
        /// Pool of frame objects not currently lent out through DQBuf; every access goes through
        /// m_queueMutex.
        /// </summary>
        private Queue<CFrameData> m_queueImgData = new Queue<CFrameData>();
        private Object m_queueMutex = new Object();
    }
}
