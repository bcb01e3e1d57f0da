namespace GxIAPINET
{
    /// <summary>
    /// Status codes as plain ints, for the places that compare or throw them without a cast.
    /// </summary>
    internal class GxErrorDefinition
    {
        public const int DX_OK = 0;
        public const int GX_STATUS_ERROR = (int)GX_STATUS_LIST.GX_STATUS_ERROR;
        public const int GX_STATUS_INVALID_PARAMETER = (int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER;
    }
}
