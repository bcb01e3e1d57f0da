using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// A transport-layer interface found by the last enumeration: its info, its cameras and its
    /// features.
    /// </summary>
    public abstract class IGXInterface
    {
        public abstract IGXInterfaceInfo GetInterfaceInfo();
        public abstract void GetAllDeviceInfo(List<IGXDeviceInfo> listDeviceInfo);
        public abstract IGXFeatureControl GetFeatureControl();
    }
}
