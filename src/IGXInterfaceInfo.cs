using System;

namespace GxIAPINET
{
    /// <summary>
    /// The info of an interface. GetType gives its transport type and hides object.GetType.
    /// </summary>
    public abstract class IGXInterfaceInfo
    {
        public abstract new GX_TL_TYPE_LIST GetType();
        public abstract String GetVendorName();
        public abstract string GetModelName();
        public abstract string GetSerialNumber();
        public abstract string GetDisplayName();
        public abstract string GetInterfaceID();
        public abstract UInt32 GetInitFlag();
    }
}
