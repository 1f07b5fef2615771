namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The synchronisation status written on an entity sent to a device: added, updated or deleted.</summary>
    public static class SPSyncStatus
    {
        public const string Added = "Added";

        public const string Updated = "Updated";

        public const string Deleted = "Deleted";
    }
}
