/*
 * Wraps one named floating-point feature of a native handle. Every getter issues a full
 * GXGetFloatValue query into the shared m_stFloatValue and returns one field, so reading min, max
 * and value takes three native calls and the numbers may come from different moments.
 */
using System;

namespace GxIAPINET
{
	class CFloatFeature : IFloatFeature
	{
		private GX_FLOAT_VALUE m_stFloatValue;
		private IntPtr m_pHandle = IntPtr.Zero;
		private string m_strFeatureName = "";
		public CFloatFeature(IntPtr pHandle, string strFeatureName)
		{
			m_pHandle = pHandle;
			m_strFeatureName = strFeatureName;
		}

		~CFloatFeature()
		{
			m_pHandle = IntPtr.Zero;
			m_strFeatureName = "";
		}

		public override double GetMin()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(m_pHandle, m_strFeatureName, ref m_stFloatValue));
			return m_stFloatValue.dMin;
		}

		public override double GetMax()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(m_pHandle, m_strFeatureName, ref m_stFloatValue));
			return m_stFloatValue.dMax;
		}

		/// <summary>
		/// Reports whether the increment field is marked valid; GetInc returns dInc whether or not
		/// it is.
		/// </summary>
		public override bool HasInc()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(m_pHandle, m_strFeatureName, ref m_stFloatValue));
			return Convert.ToBoolean(m_stFloatValue.bIncIsValid);
		}

		public override double GetInc()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(m_pHandle, m_strFeatureName, ref m_stFloatValue));
			return m_stFloatValue.dInc;
		}

		public override string GetUnit()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(m_pHandle, m_strFeatureName, ref m_stFloatValue));
			return m_stFloatValue.szUnit;
		}

		public override double GetValue()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(m_pHandle, m_strFeatureName, ref m_stFloatValue));
			return m_stFloatValue.dCurValue;
		}

		/// <summary>
		/// Writes the value directly; no range or increment check is made here, so limits are left
		/// to the native call.
		/// </summary>
		public override void SetValue(double dValue)
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetFloatValue(m_pHandle, m_strFeatureName, dValue));
		}
	}
}
