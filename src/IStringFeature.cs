using System;

namespace GxIAPINET
{
    /// <summary>
    /// A text feature with its maximum length.
    /// </summary>
    public abstract class IStringFeature
    {
        public abstract string GetValue();
        public abstract void SetValue(string strValue);
        public abstract Int64 GetStringMaxLength();
    }
}
