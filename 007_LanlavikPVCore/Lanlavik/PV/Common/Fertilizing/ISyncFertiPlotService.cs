using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Contrat du service de synchro offline SyncFertiPlotService
    /// </summary>
    public interface ISyncFertiPlotService : ISyncService
    {
    }
}
