using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>A list of settings of any kind, as loaded or saved for all the client levels.</summary>
    public class SettingsBaseCollection : List<SettingsBase>
    {
        public SettingsBaseCollection()
        {
        }

        public SettingsBaseCollection(IEnumerable<SettingsBase> settings)
            : base(settings)
        {
        }
    }
}
