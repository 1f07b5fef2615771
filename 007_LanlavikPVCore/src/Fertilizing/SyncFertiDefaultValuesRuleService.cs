/*
 * Builds the localized synchronization message for fertilization default values. The message id
 * names a resource format string. For a deleted-or-modified error the entity's RegionLevel2Code
 * fills its first argument; for any other error kind that argument is an empty string.
 */
using System.Globalization;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Cette classe implémente le contrôle de règle des valeurs par défaut en fertilisation lors de la synchronisation.
    /// </summary>
    public class SyncFertiDefaultValuesRuleService : SyncRuleService<FertiDefaultValues, SyncFertiDefaultValuesMessageParameters>
    {
        ///<inheritdoc/>
        protected override string GetSyncMessage(FertiDefaultValues entity, SyncFertiDefaultValuesMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // A null entity, null parameters or null message id are rejected before any resource
            // lookup.
            ParameterHelper.CheckNullParameter(entity, "fertiDefaultValues");
            ParameterHelper.CheckNullParameter(syncMessageParameters, nameof(syncMessageParameters));
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, nameof(syncMessageParameters.MessageId));
            string regionLevel2Code = string.Empty;
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
            {
                regionLevel2Code = entity.RegionLevel2Code;
            }

            // Formatted with the current culture; a resource with no {0} placeholder simply
            // ignores the extra argument.
            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), regionLevel2Code);
        }
    }
}
