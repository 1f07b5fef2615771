using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.POI
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPieceOfInformationService
    /// </summary>
    public interface ISyncPieceOfInformationService : ISyncService
    {
    }
}
