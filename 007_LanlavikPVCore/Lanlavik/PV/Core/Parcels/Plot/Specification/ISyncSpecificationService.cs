using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot.Specification
{
    /// <summary>
    /// Contrat du service SyncSpecificationService
    /// </summary>
    public interface ISyncSpecificationService : ISyncService
    {
    }
}
