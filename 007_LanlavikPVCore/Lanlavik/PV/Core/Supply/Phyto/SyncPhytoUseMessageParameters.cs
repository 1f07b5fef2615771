using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>Sync message parameters specific to phyto uses.</summary>
    public class SyncPhytoUseMessageParameters : SyncMessageParameters
    {
    }
}
