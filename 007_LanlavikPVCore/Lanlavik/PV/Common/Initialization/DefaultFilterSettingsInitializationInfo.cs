using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a new domain's default filter is initialised from: the client's own settings, or defaults opening on the given harvest year.
    /// </summary>
    public class DefaultFilterSettingsInitializationInfo
    {
        public DefaultFilterSettings ClientDefaultFilterSettings { get; set; }

        /// <summary>The harvest year of the default settings, required when the client gives none.</summary>
        public Guid HarvestYearId { get; set; }
    }
}
