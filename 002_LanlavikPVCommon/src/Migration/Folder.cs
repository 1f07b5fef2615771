using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Migration
{
    /// <summary>A customer's folder in the application migrated from: its farms, and whether one of them is in the domain already.</summary>
    public class Folder
    {
        public List<Exploitation> Exploitations { get; set; }

        public bool IsFarmInDomain { get; set; }

        /// <summary>The folder's country (ISO code, on two or three letters).</summary>
        public string Country { get; set; }

        public string Name { get; set; }

        /// <summary>The version of the application the folder was last opened with ("8.19"...).</summary>
        public string Version { get; set; }

        /// <summary>The version as shown.</summary>
        public string VersionLabel { get; set; }

        public string FarmName { get; set; }

        public int? HarvestYearMin { get; set; }

        public int? HarvestYearMax { get; set; }

        /// <summary>Whether the application migrated from prepared the folder for the migration.</summary>
        public bool? IsMigrationPrepared { get; set; }

        /// <summary>Whether the folder holds several farms (none when unknown).</summary>
        public bool? IsMultiFarming { get; set; }

        public DateTime? StartingDate { get; set; }

        /// <summary>Whether the user chose to migrate the folder.</summary>
        public bool? IsSelectedToMigrate { get; set; }

        public string Path { get; set; }

        public string ApplicationName { get; set; }

        /// <summary>The farms of the folder kept for the migration.</summary>
        public List<Exploitation> KeptExploitations { get; set; }
    }
}
