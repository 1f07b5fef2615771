using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Définit les paramètres caractérisant le message de synchronisation à enregistrer
    /// </summary>
    public class SyncCadastralPlotMessageParameters : SyncMessageParameters
    {
    }
}
