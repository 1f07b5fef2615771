namespace Lanlavik.PV.Sync
{
    /// <summary>The current change tracking versions of the client's and the server's databases (the synchronisation test
    /// screen shows them; null while unknown).</summary>
    public class CurrentVersions
    {
        public int? SyncClientCurrentVersion { get; set; }

        public int? SyncServerCurrentVersion { get; set; }
    }
}
