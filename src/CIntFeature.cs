/*
 * Reads and writes one named integer setting through GxIAPI for the handle and name given at
 * construction. Every status the library returns goes through ErrorHelper.CheckGxErrorCode before
 * a value is used. SetValue passes the value straight on, so checking it against min, max and step
 * is left to the library.
 */
using System;

namespace GxIAPINET
{
	/// <summary>
	/// Integer setting with limits and step; each getter fetches the full struct again, so values
	/// come from separate reads.
	/// </summary>
	class CIntFeature : IIntFeature
	{
		/// <summary>
		/// Filled by each getter's read, which then returns one field; the other fields are not
		/// used by later calls.
		/// </summary>
		private GX_INT_VALUE m_stIntValue;
		private IntPtr m_pHandle = IntPtr.Zero;
		private string m_strFeatureName = "";
		public CIntFeature(IntPtr pHandle, string strFeatureName)
		{
			m_pHandle = pHandle;
			m_strFeatureName = strFeatureName;
		}

		~CIntFeature()
		{
			m_pHandle = IntPtr.Zero;
			m_strFeatureName = "";
		}

		public override Int64 GetMin()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
			return m_stIntValue.nMin;
		}

		public override Int64 GetMax()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
			return m_stIntValue.nMax;
		}

		public override Int64 GetInc()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
			return m_stIntValue.nInc;
		}

		public override Int64 GetValue()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
			return m_stIntValue.nCurValue;
		}

		public override void SetValue(Int64 nValue)
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetIntValue(m_pHandle, m_strFeatureName, nValue));
		}
	}
}
