using System;
using System.Linq;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Reads the user's default filter settings.</summary>
    public static class DefaultFilterSettingsHelper
    {
        /// <summary>The farm group of the default filter (the first one chosen); Guid.Empty when there is none.</summary>
        public static Guid GetDefaultFarmGroupId(DefaultFilterSettings defaultFilterSettings)
        {
            return defaultFilterSettings?.FarmGroupIds?.FirstOrDefault() ?? Guid.Empty;
        }
    }
}
