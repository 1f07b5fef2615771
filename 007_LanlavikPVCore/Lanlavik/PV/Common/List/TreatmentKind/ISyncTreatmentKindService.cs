using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    /// <summary>
    /// Contrat du service de synchro offline SyncTreatmentKindService
    /// </summary>
    public interface ISyncTreatmentKindService : ISyncService
    {
    }
}
