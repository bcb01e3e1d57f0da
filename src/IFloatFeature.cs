namespace GxIAPINET
{
    /// <summary>
    /// A float feature with its limits, step and unit.
    /// </summary>
    public abstract class IFloatFeature
    {
        public abstract double GetMin();
        public abstract double GetMax();
        public abstract bool HasInc();
        public abstract double GetInc();
        public abstract string GetUnit();
        public abstract double GetValue();
        public abstract void SetValue(double dValue);
    }
}
