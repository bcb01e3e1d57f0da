/*
 * Runs one named command feature on a native handle through GXSetCommandValueEx, with nothing
 * cached; ErrorHelper.CheckGxErrorCode turns a nonzero status into an exception.
 */
using System;

namespace GxIAPINET
{
	class CCommandFeature : ICommandFeature
	{
		private IntPtr m_pHandle = IntPtr.Zero;
		private string m_strFeatureName = "";
		public CCommandFeature(IntPtr pHandle, string strFeatureName)
		{
			m_pHandle = pHandle;
			m_strFeatureName = strFeatureName;
		}

		~CCommandFeature()
		{
			m_pHandle = IntPtr.Zero;
			m_strFeatureName = "";
		}

		public override void Execute()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetCommandValueEx(m_pHandle, m_strFeatureName));
		}
	}
}
