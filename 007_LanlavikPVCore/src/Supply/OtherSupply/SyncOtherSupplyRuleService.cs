/*
 * Builds the localized text of a synchronization message for an OtherSupply entity. A non-empty
 * message from the base class is returned as is. Otherwise the resource text for MessageId is
 * formatted with the supply name, and with the farm-group name and old value where they apply. The
 * farm-group name comes from LoadThirdService.GetFarmGroup, which is given a dictionary that lives
 * as long as this service instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    public class SyncOtherSupplyRuleService : SyncSupplyRuleService<Common.Supply.OtherSupply.OtherSupply, SyncOtherSupplyMessageParameters>
    {
        /// <summary>
        /// This dictionary is shared by every GetSyncMessage call on the instance and is passed to
        /// each farm-group lookup.
        /// </summary>
        private readonly Dictionary<Guid, LookupFarmGroup> _farmGroupIds = new Dictionary<Guid, LookupFarmGroup>();

        protected override string GetSyncMessage(Common.Supply.OtherSupply.OtherSupply entity, SyncOtherSupplyMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            string message = base.GetSyncMessage(entity, syncMessageParameters, connect, businessResult);
            // A non-empty base message wins, and none of the formatting below runs.
            if (!string.IsNullOrEmpty(message)) return message;

            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            LookupFarmGroup lookupFarmGroup = null;
            // A null or Guid.Empty id skips the lookup. The label then stays an empty string but
            // still fills its placeholder.
            if (entity.OtherSupplyDescription.FarmGroupId is not null && entity.OtherSupplyDescription.FarmGroupId != Guid.Empty)
                lookupFarmGroup = LoadThirdService.GetFarmGroup((Guid)entity.OtherSupplyDescription.FarmGroupId, _farmGroupIds, connect, businessResult);
            string farmGroupLabel = lookupFarmGroup?.Name ?? string.Empty;

            // The unit sync message takes only the supply name as {0}.
            if (syncMessageParameters.MessageId == "Core.Supply.OtherSupply.Message.OtherSupplyUnitSyncMessage")
            {
                message = string.Format(CultureInfo.CurrentCulture, message, entity.SupplyDescription.Name);
                return message;
            }

            // For RenamedExisting with a farm group, the placeholders are label, old value, new
            // name. The check below tests only null, so a Guid.Empty id also takes this form with
            // an empty label. For other kinds, name "Diesel" and group "North" give {0}=Diesel and
            // {1}=North.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
            {
                if (entity.OtherSupplyDescription.FarmGroupId is not null)
                    message = string.Format(CultureInfo.CurrentCulture, message, farmGroupLabel, syncMessageParameters.OldValue, entity.SupplyDescription.Name);
                else
                    message = string.Format(CultureInfo.CurrentCulture, message, syncMessageParameters.OldValue, entity.SupplyDescription.Name);
            }
            else
                message = string.Format(CultureInfo.CurrentCulture, message, entity.SupplyDescription.Name, farmGroupLabel);

            return message;
        }
    }
}
