using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Common.Economic.Operation
{
    /// <summary>Sync message parameters specific to operation prices.</summary>
    public class SyncOperationPriceMessageParameters : SyncMessageParameters
    {
    }
}
