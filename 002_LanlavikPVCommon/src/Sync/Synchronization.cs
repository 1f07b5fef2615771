namespace Lanlavik.PV.Common.Sync
{
    /// <summary>A synchronisation set up for a customer: the domain its standard data and its referential data are synchronised in.</summary>
    public class Synchronization
    {
        public int SyncDomainId { get; set; }

        public int ReferentialDomainId { get; set; }
    }
}
