namespace Lanlavik.PV.Common.Migration
{
    /// <summary>An application a customer's folders can be migrated from, offered in the migration wizard.</summary>
    public class ApplicationToMigrate
    {
        public ApplicationToMigrateKind ApplicationToMigrateKind { get; set; }

        public string Name { get; set; }

        /// <summary>Whether the user chose this application (one at a time).</summary>
        public bool IsApplicationSelected { get; set; }
    }
}
