namespace GxIAPINET
{
    /// <summary>
    /// What RegisterFeatureCallback returns; hand it back to UnregisterFeatureCallback.
    /// </summary>
    public abstract class GX_FEATURE_CALLBACK_HANDLE
    {
    }
}
