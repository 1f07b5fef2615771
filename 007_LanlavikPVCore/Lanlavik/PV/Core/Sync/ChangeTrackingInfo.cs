namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// The size of a change-tracked table and of its change tracking side table at one moment (a row of
    /// PV.ChangeTrackingHistory).
    /// </summary>
    public class ChangeTrackingInfo
    {
        /// <summary>The table, with its schema (PV.Plot).</summary>
        public string TableName { get; set; }

        public long TableRows { get; set; }

        public decimal TableMBSize { get; set; }

        /// <summary>The rows of the table's change tracking side table.</summary>
        public long ChangeTrackingRows { get; set; }

        public decimal ChangeTrackingMBSize { get; set; }
    }
}
