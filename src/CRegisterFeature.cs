using System;

namespace GxIAPINET
{
	/// <summary>
	/// Register (buffer) setting: a block of bytes whose length the library reports.
	/// </summary>
	class CRegisterFeature : IRegisterFeature
	{
		private IntPtr m_pHandle = IntPtr.Zero;
		private string m_strFeatureName = "";
		public CRegisterFeature(string strFeatureName, IntPtr pHandle)
		{
			m_pHandle = pHandle;
			m_strFeatureName = strFeatureName;
		}

		~CRegisterFeature()
		{
			m_pHandle = IntPtr.Zero;
			m_strFeatureName = "";
		}

		public override UInt64 GetLength()
		{
			UInt64 nLength = 0;
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetRegisterLength(m_pHandle, m_strFeatureName, ref nLength));
			return nLength;
		}

		public override byte[] GetBuffer()
		{
			// The buffer is sized from the length first; the library reports how much it filled.
			UInt64 nLength = GetLength();
			byte[] byBuffer = new byte[nLength];
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetRegisterValue(m_pHandle, m_strFeatureName, byBuffer, ref nLength));
			if (nLength < (UInt64)byBuffer.Length)
			{
				Array.Resize(ref byBuffer, (int)nLength);
			}
			return byBuffer;
		}

		public override void SetBuffer(byte[] byBuffer)
		{
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetRegisterValue(m_pHandle, m_strFeatureName, byBuffer, (UInt64)byBuffer.Length));
		}
	}
}
