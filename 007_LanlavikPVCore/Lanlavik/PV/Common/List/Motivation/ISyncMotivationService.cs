using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.List.Motivation
{
    /// <summary>
    /// Contrat du service de synchro offline SyncMotivationService
    /// </summary>
    public interface ISyncMotivationService : ISyncService
    {
    }
}
