/*
 * Exposes one named boolean feature of a native handle; GetValue and SetValue each call GxIAPI
 * directly, and ErrorHelper.CheckGxErrorCode turns a nonzero status into an exception.
 */
using System;

namespace GxIAPINET
{
    class CBoolFeature : IBoolFeature
    {
        private IntPtr m_pHandle = IntPtr.Zero;
        private string m_strFeatureName = "";
        public CBoolFeature(IntPtr pHandle, string strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        /// <summary>
        /// The finalizer only clears the stored handle and name; it releases nothing native.
        /// </summary>
        ~CBoolFeature()
        {
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        public override bool GetValue()
        {
            bool bValue = false;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetBoolValue(m_pHandle, m_strFeatureName, ref bValue));
            return bValue;
        }

        public override void SetValue(bool bValue)
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetBoolValue(m_pHandle, m_strFeatureName, bValue));
        }
    }
}
