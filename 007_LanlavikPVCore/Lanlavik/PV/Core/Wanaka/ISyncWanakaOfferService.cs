using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Contrat du service SyncWanakaOfferService
    /// </summary>
    public interface ISyncWanakaOfferService : ISyncService
    {
    }
}
