using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>
    /// Contrat du service de synchro offline SyncCadastralPlotService
    /// </summary>
    public interface ISyncCadastralPlotService : ISyncService
    {
    }
}
