/*
 * Holds the native handle returned when a device-offline callback is registered, so it can be
 * handed back later.
 */
using System;

namespace GxIAPINET
{
    class CGX_DEVICE_OFFLINE_CALLBACK_HANDLE : GX_DEVICE_OFFLINE_CALLBACK_HANDLE
    {
        public CGX_DEVICE_OFFLINE_CALLBACK_HANDLE(IntPtr pHandle)
        {
            m_pCbHandle = pHandle;
        }

        public IntPtr GetHandle()
        {
            return m_pCbHandle;
        }

        private IntPtr m_pCbHandle = IntPtr.Zero;
    }
}
