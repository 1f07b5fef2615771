using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// The import settings of one concept for a domain or a third: the default folder files are imported from and
    /// the last import task run for the concept (SettingsId is the id of the default-path row).
    /// </summary>
    public class IESelectedConceptSettings : SettingsBase
    {
        /// <summary>The concept the settings are for (Default: the default path only, no concept row).</summary>
        public Concept ConceptId { get; set; }

        /// <summary>Id of the concept's settings row.</summary>
        public Guid IEConceptSettingsId { get; set; }

        /// <summary>The folder files are imported from by default.</summary>
        public string Path { get; set; }

        /// <summary>The last import task run for the concept.</summary>
        public Guid LastLaunchId { get; set; }
    }
}
