/*
 * Returns the sync rule message for operation prices by looking up the resource string whose
 * identifier is passed in the message parameters; the entity, connection and result are not used.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class SyncOperationPriceRuleService : SyncRuleService<OperationPrice, SyncOperationPriceMessageParameters>
    {
        protected override string GetSyncMessage(OperationPrice entity, SyncOperationPriceMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult) => ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
    }
}
