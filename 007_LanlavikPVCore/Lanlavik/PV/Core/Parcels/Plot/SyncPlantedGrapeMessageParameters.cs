using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>Parameters of the synchronisation messages of the planted grapes.</summary>
    public class SyncPlantedGrapeMessageParameters : SyncMessageParameters
    {
    }
}
