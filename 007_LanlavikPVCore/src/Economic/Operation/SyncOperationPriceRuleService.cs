using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>
    /// Uses the base sync rule behaviour with operation price message parameters.
    /// </summary>
    public class SyncOperationPriceRuleService : SyncRuleService<OperationPrice, SyncOperationPriceMessageParameters>
    {
    }
}
