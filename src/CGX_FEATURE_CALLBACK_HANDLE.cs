using System;

namespace GxIAPINET
{
    /// <summary>
    /// Holds the native handle returned when a feature callback is registered, for passing back on
    /// unregister.
    /// </summary>
    class CGX_FEATURE_CALLBACK_HANDLE : GX_FEATURE_CALLBACK_HANDLE
    {
        public CGX_FEATURE_CALLBACK_HANDLE(IntPtr handle)
        {
            m_featureCbHandle = handle;
        }

        public IntPtr GetHandle()
        {
            return m_featureCbHandle;
        }

        private IntPtr m_featureCbHandle = IntPtr.Zero;

    }
}
