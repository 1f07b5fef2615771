/*
 * Builds a sync message for a secondary object from the resource string named by MessageId. When
 * the error kind is DeletedModified, the string is formatted with the object's name and its farm
 * group's name; otherwise no arguments are supplied.
 */
using System;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Map.Secondary
{
    public class SyncSecondaryObjectRuleService : SyncRuleService<SecondaryObject, SyncSecondaryObjectMessageParameters>
    {
        protected override string GetSyncMessage(SecondaryObject entity, SyncSecondaryObjectMessageParameters syncMessageParameters,
            Connect connect, BusinessResult businessResult)
        {
            String messageText;

            messageText = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // FarmGroupId.Value throws InvalidOperationException when the object has no farm
            // group. The group is loaded through the lookup cache even when its name is not used.
            LookupFarmGroup farmGroup = LoadThirdService.GetFarmGroup(entity.FarmGroupId.Value, GetLookupCache<LookupFarmGroup>(), connect, businessResult);

            Object[] arguments = null;

            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
            {
                arguments = new Object[] { entity.Name, farmGroup.Name };
            }

            messageText = String.Format(System.Globalization.CultureInfo.CurrentCulture, messageText, arguments);

            return messageText;
        }
    }
}
