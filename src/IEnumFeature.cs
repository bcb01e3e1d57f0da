using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// An enumeration feature, read and set by symbol.
    /// </summary>
    public abstract class IEnumFeature
    {
        public abstract List<string> GetEnumEntryList();
        public abstract string GetValue();
        public abstract void SetValue(string strValue);
    }
}
