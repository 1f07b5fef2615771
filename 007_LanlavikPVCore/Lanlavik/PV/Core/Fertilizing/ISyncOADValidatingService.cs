using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Contrat du service SyncOADValidatingService
    /// </summary>
    public interface ISyncOADValidatingService : ISyncService
    {
    }
}
