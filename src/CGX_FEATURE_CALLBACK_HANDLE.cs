using System;

namespace GxIAPINET
{
    /// <summary>
    /// Holds the native handle returned when a feature callback is registered, and the name of its
    /// feature, for passing back on unregister.
    /// </summary>
    class CGX_FEATURE_CALLBACK_HANDLE : GX_FEATURE_CALLBACK_HANDLE
    {
        public CGX_FEATURE_CALLBACK_HANDLE(IntPtr handle, string strFeatureName)
        {
            m_featureCbHandle = handle;
            m_strFeatureName = strFeatureName;
        }

        public IntPtr GetHandle()
        {
            return m_featureCbHandle;
        }

        public string GetFeatureName()
        {
            return m_strFeatureName;
        }

        private IntPtr m_featureCbHandle = IntPtr.Zero;
        private string m_strFeatureName = null;

    }
}
