using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// Contrat du service SyncClaimService
    /// </summary>
    public interface ISyncClaimService : ISyncService
    {
    }
}
