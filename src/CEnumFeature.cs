/*
 * Reads and writes one named enumeration feature of a native handle by its symbolic strings; each
 * read fills the shared m_stEnumValue struct anew, and writes pass the string straight to the
 * native setter.
 */
using System;
using System.Collections.Generic;

namespace GxIAPINET
{
	class CEnumFeature : IEnumFeature
	{
		/// <summary>
		/// Scratch buffer that every read overwrites; its contents are current only right after a
		/// query.
		/// </summary>
		private GX_ENUM_VALUE m_stEnumValue;
		private IntPtr m_pHandle = IntPtr.Zero;
		private string m_strFeatureName = "";
		public CEnumFeature(IntPtr pHandle, string strFeatureName)
		{
			m_pHandle = pHandle;
			m_strFeatureName = strFeatureName;
		}

		~CEnumFeature()
		{
			m_pHandle = IntPtr.Zero;
			m_strFeatureName = "";
		}

		public override List<string> GetEnumEntryList()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEnumValue(m_pHandle, m_strFeatureName, ref m_stEnumValue));
			List<string> listEnum = new List<string>();
			// Reads nSupportedNum entries from the struct just filled; a count of zero gives an
			// empty list.
			for (int i = 0; i < (long)m_stEnumValue.nSupportedNum; i++)
			{
				listEnum.Add(m_stEnumValue.nArrySupportedValue[i].strCurSymbolic);
			}
			return listEnum;
		}

		public override string GetValue()
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEnumValue(m_pHandle, m_strFeatureName, ref m_stEnumValue));
			return m_stEnumValue.stCurValue.strCurSymbolic;
		}

		public override void SetValue(string strValue)
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetEnumValueByString(m_pHandle, m_strFeatureName, strValue));
		}
	}
}
