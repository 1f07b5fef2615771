using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using System;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Sync rule service for farmstar codes.
    /// </summary>
    public class SyncFarmstarCodeRuleService : SyncRuleService<FarmstarCode, SyncFarmstarCodeMessageParameters>
    {
        /// <summary>
        /// Gets the sync message.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="syncMessageParameters">The message parameters.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        protected override string GetSyncMessage(FarmstarCode entity, SyncFarmstarCodeMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, Data.BusinessResult businessResult)
        {
            // The message text is a format template that comes from the resources and is chosen by
            // the message id.
            string result = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Only the "description data deleted" error puts the entity's code into the text;
            // every other kind returns the template as is.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                // The template is expected to hold one placeholder for the code; extra
                // placeholders would make Format throw.
                return String.Format(CultureInfo.CurrentCulture, result, entity.Code);
            }

            return result;
        }
    }
}
