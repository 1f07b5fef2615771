namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The kinds of changes a synchronization message asks for.
    /// </summary>
    public class SyncMessageParameters : Lanlavik.PV.Common.BusinessFilter.SyncFilter
    {
        public bool LoadAddedEntities { get; set; } = true;

        public bool LoadUpdatedEntities { get; set; } = true;

        public bool LoadDeletedEntities { get; set; } = true;

        /// <summary>Error kind of the warning a business synchronisation message is added as.</summary>
        public int ErrorKind { get; set; }
    }
}
