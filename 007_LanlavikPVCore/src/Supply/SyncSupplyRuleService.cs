using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Rule Synchronization services for Supply   
    /// </summary>
    /// <typeparam name="TSupply">Supply type</typeparam>
    /// <typeparam name="TSyncSupplyMessageParameters">SyncSupply SyncMessageParameters Type</typeparam>
    public class SyncSupplyRuleService<TSupply, TSyncSupplyMessageParameters> : SyncRuleService<TSupply, TSyncSupplyMessageParameters>
        where TSupply : Lanlavik.PV.Common.Supply.Supply
		where TSyncSupplyMessageParameters : SyncSupplyMessageParameters
    {
        #region Protected methods

        /// <summary>
        /// Gets the Synchronization Message
        /// </summary>
        /// <param name="connect">Connection to getting information lank to the messages</param>
        /// <param name="businessResult">BusinessResult</param>
        protected override string GetSyncMessage(TSupply entity, TSyncSupplyMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Any other error kind yields an empty message.
            string message = string.Empty;

            // Only the deleted-description case builds text. It uses the supply description name
            // as the format argument, so SupplyDescription must not be null here.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, entity.SupplyDescription.Name);
            }

            return message;
        }
		#endregion
	}
}
