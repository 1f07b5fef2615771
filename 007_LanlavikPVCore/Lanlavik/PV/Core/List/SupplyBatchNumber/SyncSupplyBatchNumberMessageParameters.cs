using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>Sync message parameters specific to supply batch numbers.</summary>
    public class SyncSupplyBatchNumberMessageParameters : SyncMessageParameters
    {
    }
}
