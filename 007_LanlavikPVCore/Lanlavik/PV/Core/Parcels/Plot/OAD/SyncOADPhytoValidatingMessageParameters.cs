using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    /// <summary>Parameters of the synchronisation messages of the phyto decision tools validated for farms.</summary>
    public class SyncOADPhytoValidatingMessageParameters : SyncMessageParameters
    {
    }
}
