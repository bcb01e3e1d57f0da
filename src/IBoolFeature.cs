namespace GxIAPINET
{
    /// <summary>
    /// An on/off feature.
    /// </summary>
    public abstract class IBoolFeature
    {
        public abstract bool GetValue();
        public abstract void SetValue(bool bValue);
    }
}
