using System;

namespace GxIAPINET
{
	/// <summary>
	/// Text setting with a maximum length; every call goes to the library.
	/// </summary>
	class CStringFeature : IStringFeature
	{
		private GX_STRING_VALUE m_stStringValue;
		private IntPtr m_pHandle = IntPtr.Zero;
		private string m_strFeatureName = "";
		public CStringFeature(IntPtr pHandle, string strFeatureName)
		{
			m_pHandle = pHandle;
			m_strFeatureName = strFeatureName;
		}

		~CStringFeature()
		{
			m_pHandle = IntPtr.Zero;
			m_strFeatureName = "";
		}

		public override string GetValue()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetStringValue(m_pHandle, m_strFeatureName, ref m_stStringValue));
			return m_stStringValue.strCurValue;
		}

		public override Int64 GetStringMaxLength()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetStringValue(m_pHandle, m_strFeatureName, ref m_stStringValue));
			return m_stStringValue.nMaxLength;
		}

		public override void SetValue(string strValue)
		{
			// A text longer than the maximum length is rejected by the library and throws.
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetStringValue(m_pHandle, m_strFeatureName, strValue));
		}
	}
}
