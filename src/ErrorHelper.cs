/*
 * Turns GxIAPI and other native status codes, null pointers and an uninitialized API into
 * CGalaxyException, so callers such as the feature wrappers need only pass the returned status.
 */
using System;
using System.Text;

namespace GxIAPINET
{
	class ErrorHelper
	{
		/// <summary>
		/// 检查GxIAPI函数的错误类型
		/// </summary>
		public static void CheckGxErrorCode(int errorCode)
		{
			if (errorCode != 0)
			{
				GX_STATUS_LIST pErrorcode = GX_STATUS_LIST.GX_STATUS_SUCCESS;
				uint nSize = 512;
				byte[] szMsg = new byte[nSize];
				// The thrown code comes from GXGetLastError, not the argument; the 512-byte
				// message is decoded with Encoding.Default and trailing nulls are trimmed.
				GxIAPI.GXGetLastError(ref pErrorcode, ref szMsg[0], ref nSize);
				errorCode = (int)pErrorcode;
				string strMsg = Encoding.Default.GetString(szMsg).TrimEnd('\0');
				throw new CGalaxyException(errorCode, strMsg);
			}
		}

		/// <summary>
		/// 检查Dalsa SDK里的函数的错误类型
		/// </summary>
		public static void CheckDxErrorCode(int errorCode, string funcName)
		{
			if (errorCode != 0)
			{
				// Any nonzero result maps to GX_STATUS_ERROR; the raw code survives only in the
				// message text.
				throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR,
                    "Call interface function \"" + funcName + "\" error. ErrorCode: " + errorCode);

			}
		}

		/// <summary>
		/// 检查指针
		/// </summary>
		public static void CheckPointer(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
			{
				throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_ENOUGH_MEMORY, "NULL pointer dereferenced");
			}
		}

		/// <summary>
		/// 检查初始化
		/// </summary>
		public static void CheckInit()
		{
			if (!CGXFactory.GetInstance().IsInit())
			{
				throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_INIT_API, "Not init API");
			}
		}
	}
}
