using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Migration
{
    /// <summary>
    /// What a folder of an application must meet to be migrated: its country among those supported, a version not below the
    /// lowest one, and whether the application must have prepared it for the migration.
    /// </summary>
    public class FolderToMigrateRequirements
    {
        public FolderToMigrateRequirements(List<string> countryCodesSupported, Version versionMin, bool isMigrationPreparationRequired)
        {
            CountryCodesSupported = countryCodesSupported;
            VersionMin = versionMin;
            IsMigrationPreparationRequired = isMigrationPreparationRequired;
        }

        /// <summary>The ISO codes (two or three letters) of the countries supported.</summary>
        public List<string> CountryCodesSupported { get; private set; }

        /// <summary>The folder's version must be at least this one.</summary>
        public Version VersionMin { get; private set; }

        public bool IsMigrationPreparationRequired { get; private set; }
    }
}
