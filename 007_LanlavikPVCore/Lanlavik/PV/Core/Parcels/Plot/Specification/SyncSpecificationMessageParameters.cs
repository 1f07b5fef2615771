using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot.Specification
{
    /// <summary>Parameters of the synchronisation messages of the specifications.</summary>
    public class SyncSpecificationMessageParameters : SyncMessageParameters
    {
    }
}
