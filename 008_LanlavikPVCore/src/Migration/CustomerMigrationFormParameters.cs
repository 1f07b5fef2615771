using Lanlavik.PV.Core.Import;

namespace Lanlavik.PV.Core.Migration
{
    /// <summary>
    /// What the customer migration wizard form is opened with (its SetParam): the communication with the migration's
    /// engine, and with the import engine that loads the folders migrated.
    /// </summary>
    public class CustomerMigrationFormParameters
    {
        public IEVisualCommunication IEVisualCommunication { get; set; }

        public CustomerMigrationVisualCommunication CustomerMigrationVisualCommunication { get; set; }
    }
}
