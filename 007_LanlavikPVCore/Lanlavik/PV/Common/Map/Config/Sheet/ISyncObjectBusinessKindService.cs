using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>
    /// Contrat du service de synchro offline SyncObjectBusinessKindService
    /// </summary>
    public interface ISyncObjectBusinessKindService : ISyncService
    {
    }
}
