using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Contrat du service SyncIEConverterStreamingService
    /// </summary>
    public interface ISyncIEConverterStreamingService : ISyncService
    {
    }
}
