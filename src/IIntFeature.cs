using System;

namespace GxIAPINET
{
    /// <summary>
    /// An integer feature with its limits and step.
    /// </summary>
    public abstract class IIntFeature
    {
        public abstract Int64 GetMin();
        public abstract Int64 GetMax();
        public abstract Int64 GetInc();
        public abstract Int64 GetValue();
        public abstract void SetValue(Int64 nValue);
    }
}
