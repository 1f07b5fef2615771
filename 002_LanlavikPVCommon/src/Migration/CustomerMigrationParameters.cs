using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Migration
{
    /// <summary>
    /// The parameters of a customer migration, filled in its wizard: the application migrated from, the folders
    /// chosen, what is migrated and from which harvest year.
    /// </summary>
    public class CustomerMigrationParameters
    {
        public Guid Id { get; set; }

        public List<ApplicationToMigrate> ApplicationToMigrates { get; set; } = new List<ApplicationToMigrate>();

        public List<Folder> FoldersToMigrate { get; set; }

        public DataToMigrateKind DataToMigrate { get; set; }

        /// <summary>The first harvest year migrated.</summary>
        public int StartingHarvestYear { get; set; }

        /// <summary>The last harvest year migrated.</summary>
        public int EndingHarvestYear { get; set; }

        /// <summary>Whether the referential was brought up to date before the migration.</summary>
        public bool IsUpdateReferentialOK { get; set; }
    }
}
