namespace GxIAPINET
{
    /// <summary>
    /// A command feature.
    /// </summary>
    public abstract class ICommandFeature
    {
        public abstract void Execute();
    }
}
