/*
 * Builds the localized sync message for a fertilizer: a non-empty message from the base supply
 * rule service is returned as is, otherwise the resource string for MessageId is formatted with
 * the supply name, the farm group name and, for renamed-existing errors, the old value, in an
 * argument order chosen by message kind.
 */
using System;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	/// <summary>
	/// Sync Fertilizer Rule Service.
	/// </summary>
	public class SyncFertilizerRuleService : SyncSupplyRuleService<PV.Common.Supply.Fertilizer.Fertilizer, SyncFertilizerMessageParameters>
	{
		/// <summary>
		/// Gets the sync message.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="syncMessageParameters">The message parameters.</param>
		/// <param name="connect">The connect.</param>
		/// <param name="businessResult">The b.r.</param>
		/// <returns></returns>
		protected override string GetSyncMessage(PV.Common.Supply.Fertilizer.Fertilizer entity, SyncFertilizerMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			string syncMessage;
			LookupFarmGroup farmGroup = null;
			object[] p = null;
			string farmGroupCodeName = string.Empty;

			syncMessage = base.GetSyncMessage(entity, syncMessageParameters, connect, businessResult);
			if (!string.IsNullOrEmpty(syncMessage))
			{
				return syncMessage;
			}

			syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

			// The farm group is looked up only for a non-null, non-empty id; otherwise, or if the
			// lookup returns null, the name stays an empty string.
			if (entity.Description.FarmGroupId != null && entity.Description.FarmGroupId != Guid.Empty)
			{
				farmGroup = LoadThirdService.GetFarmGroup((Guid)entity.Description.FarmGroupId, GetLookupCache<LookupFarmGroup>(), connect, businessResult);

				if (farmGroup != null)
				{
					farmGroupCodeName = farmGroup.Name;
				}
			}

			// The unit message takes a single argument, the supply name, so the farm group is not
			// passed.
			if (syncMessageParameters.MessageId == "Core.Supply.Fertilizer.Message.FertilizerUnitSyncMessage")
			{
				p = new object[] { entity.SupplyDescription.Name };
				syncMessage = string.Format(CultureInfo.CurrentCulture, syncMessage, p);
				return syncMessage;
			}

			if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
			{
				// This tests only for null, so an empty Guid still yields three arguments, with an
				// empty farm group name first.
				if (entity.Description.FarmGroupId != null)
				{
					p = new object[] { farmGroupCodeName, syncMessageParameters.OldValue, entity.SupplyDescription.Name };
				}
				else
				{
					p = new object[] { syncMessageParameters.OldValue, entity.SupplyDescription.Name };
				}
				syncMessage = string.Format(CultureInfo.CurrentCulture, syncMessage, p);
			}
			else
			{
				// Every other message receives the supply name as {0} and the farm group name as
				// {1}.
				p = new object[] { entity.SupplyDescription.Name, farmGroupCodeName };
				syncMessage = string.Format(CultureInfo.CurrentCulture, syncMessage, p);
			}

			return syncMessage;
		}
	}
}
