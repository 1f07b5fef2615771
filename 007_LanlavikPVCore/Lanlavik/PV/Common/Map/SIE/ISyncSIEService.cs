using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.SIE
{
    /// <summary>
    /// Contrat du service de synchro offline SyncSIEService
    /// </summary>
    public interface ISyncSIEService : ISyncService
    {
    }
}
