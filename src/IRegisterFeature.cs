using System;

namespace GxIAPINET
{
    /// <summary>
    /// A register (buffer) feature: a block of bytes of fixed length.
    /// </summary>
    public abstract class IRegisterFeature
    {
        public abstract UInt64 GetLength();
        public abstract byte[] GetBuffer();
        public abstract void SetBuffer(byte[] byBuffer);
    }
}
