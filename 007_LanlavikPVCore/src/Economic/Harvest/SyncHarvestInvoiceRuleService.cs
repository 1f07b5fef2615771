/*
 * Sync rules for harvest invoices find invoices whose farm, harvest year, third or harvest
 * movement no longer exists in the database, and record a localized sync message on each one.
 * CheckDeletedFarms and CheckLinkedData call the base CheckExistingData with a key selector, a
 * message id and the table and column to test. GetSyncMessage then builds the message text,
 * loading a readable name for the missing reference. Farm problems are tagged FarmDeleted and all
 * others DescriptionDataDeleted, and callers use these kinds to pick out the affected invoice ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Implements the <see cref="SyncRuleService{TEntity, TSyncMessageParameters}"/> for <see cref="HarvestInvoice"/>
	/// </summary>
	internal class SyncHarvestInvoiceRuleService : SyncRuleService<HarvestInvoice, SyncMessageParameters>
	{
		/// <summary>
		/// These four constants serve both as resource keys for the message text and as the switch
		/// cases in GetSyncMessage, so renaming one means renaming its resource entry too.
		/// </summary>
		private const string _deletedFarmMessage = "Core.Economic.Harvest.Message.DeletedFarmSyncHarvestInvoiceMessage";
		private const string _deletedHarvestYearMessage = "Core.Economic.Harvest.Message.DeletedHarvestYearSyncHarvestInvoiceMessage";
		private const string _deletedThirdMessage = "Core.Economic.Harvest.Message.DeletedThirdSyncHarvestInvoiceMessage";
		private const string _deletedHarvestMovementMessage = "Core.Economic.Harvest.Message.DeletedHarvestMovementSyncHarvestInvoiceMessage";

		/// <inheritdoc/>
		protected override string GetSyncMessage(HarvestInvoice entity, SyncMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
		{
			// Stays null for an unknown message id or when a lookup finds nothing, so the message
			// is then formatted with an empty argument.
			object parameter = null;
			switch (syncMessageParameters.MessageId)
			{
				case _deletedFarmMessage:
					var farm = LoadThirdService.GetFarm(entity.Description.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);
					parameter = farm?.Name;
					break;
				case _deletedHarvestYearMessage:
					var harvestYear = LoadListService.GetHarvestYear(entity.Description.HarvestYearId, GetLookupCache<LookupHarvestYear>(), connect, businessResult);
					parameter = harvestYear?.YearId;
					break;
				case _deletedThirdMessage:
					var externalThirdService = new LoadThirdService();
					// Loads only the one third referenced by the invoice; the out value is
					// discarded, and parameter is set only when at least one third comes back.
					var externalThirdFilter = new LookupExternalThirdFilter() { IdsToLoad = new HashSet<Guid> { entity.Description.ThirdId.Value } };
					var externalThirds = externalThirdService.LoadExternalThirds(externalThirdFilter, connect, out _);
					if (externalThirds.IsNotNullOrEmpty())
					{
						parameter = externalThirds[0].Name;
					}
					break;
				case _deletedHarvestMovementMessage:
					// A deleted movement can't be loaded for a name, so the invoice's own code is
					// shown instead.
					parameter = entity.Description.Code;
					break;
				default:
					break;
			}
			// Example: for _deletedFarmMessage with a farm named "North", the placeholder in the
			// resource string receives "North", formatted with the current culture.
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), parameter);
		}

		#region Check

		internal BusinessResult<List<Guid>> CheckDeletedFarms(HarvestInvoiceCollection entities)
		{
			BusinessResult<List<Guid>> res = new BusinessResult<List<Guid>>();
			// Null or empty input returns the new result untouched, without running the check.
			if (entities.IsNullOrEmpty())
			{
				return res;
			}
			CheckExistingData(entities, item => (Guid?)item.Description.FarmId, new SyncMessageParameters { MessageId = _deletedFarmMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", res);
			// Collects the Id of every entity whose violation in res has kind FarmDeleted, giving
			// the caller the invoices to skip.
			res.Value = new CommonRule().GetViolatedEntityIds(res, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted);
			return res;
		}

		internal BusinessResult CheckLinkedData(HarvestInvoiceCollection invoices)
		{
			BusinessResult res = new BusinessResult();
			// Each CheckExistingData call returns its own result; merging them gives one result
			// that holds the violations of all three checks.
			res.Merge(CheckExistingData(invoices, invoice => (Guid?)invoice.Description.HarvestYearId, new SyncMessageParameters { MessageId = _deletedHarvestYearMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id"));
			res.Merge(CheckExistingData(invoices, invoice => invoice.Description.ThirdId, new SyncMessageParameters { MessageId = _deletedThirdMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id"));
			CheckHarvestMovement(invoices, res);
			return res;
		}
		private void CheckHarvestMovement(HarvestInvoiceCollection invoices, BusinessResult businessResult)
		{
			// Flattens every line of every invoice, so the same movement id can appear more than
			// once.
			List<Guid> movementIds = invoices.SelectMany(item => item.Lines.Select(x => x.HarvestMovementId)).ToList();
			List<Guid> unexistingMovementIds = new CommonRuleService().GetUnexistingIds(movementIds, "PV.ActionSupport_HarvestMovement", "Id", null, businessResult);
			// IsSuccess is read on the shared result, so whatever was merged into it before this
			// call also decides whether messages are added.
			if (businessResult.IsSuccess && unexistingMovementIds.IsNotNullOrEmpty())
			{
				foreach (HarvestInvoice harvestInvoice in invoices)
				{
					foreach (HarvestInvoiceLine harvestInvoiceLine in harvestInvoice.Lines)
					{
						if (unexistingMovementIds.Contains(harvestInvoiceLine.HarvestMovementId))
						{
							// Added once per line with a missing movement, so an invoice with two
							// such lines receives two messages.
							AddBusinessSyncMessage(harvestInvoice, new SyncMessageParameters { MessageId = _deletedHarvestMovementMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, businessResult);
						}
					}
				}
			}
		}


		#endregion
	}
}
