/*
 * Declares the operations an acquisition stream provides: starting and stopping the grab,
 * receiving images through a callback, GetImage or DQBuf, stream features, the buffer queue and
 * buffer settings, and closing.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// An acquisition stream of an open camera: grab by capture callback, by GetImage, or by
    /// DQBuf/QBuf over the stream's buffers.
    /// </summary>
    public abstract class IGXStream
    {
        public abstract void StartGrab();
        public abstract void StopGrab();
        public abstract void RegisterCaptureCallback(object objUserParam, CaptureDelegate delCaptureFun);
        public abstract void UnregisterCaptureCallback();
        public abstract IImageData GetImage(UInt32 nTimeout);
        public abstract IImageData GetImageNoThrow(UInt32 nTimeout);
        /// <summary>
        /// The IFrameData returned here is the type that QBuf takes back.
        /// </summary>
        public abstract IFrameData DQBuf(UInt32 nTimeout);
        public abstract void QBuf(IFrameData frameData);
        public abstract IGXFeatureControl GetFeatureControl();
        public abstract void FlushQueue();
        public abstract void Close();
        public abstract void SetAcqusitionBufferNumber(UInt64 nBufferNum);
        public abstract UInt32 GetOptimalPacketSize();
        public abstract UInt64 GetPayloadSize();
        public abstract void RegisterBuffer(IntPtr pBuffer, UInt32 pBufferSize, IntPtr pUserParam);
        public abstract void UnRegisterBuffer(IntPtr pBuffer);
    }
}
