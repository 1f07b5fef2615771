using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.SNA
{
    /// <summary>
    /// Contrat du service SyncSnaService
    /// </summary>
    public interface ISyncSnaService : ISyncService
    {
    }
}
