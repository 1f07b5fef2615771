using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>
    /// Contrat du service de synchro offline SyncReferencePointService
    /// </summary>
    public interface ISyncReferencePointService : ISyncService
    {
    }
}
