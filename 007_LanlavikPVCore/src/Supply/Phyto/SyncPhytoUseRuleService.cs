/*
 * Builds the text shown for a phyto use during sync by looking up the names of its phyto, crop,
 * target and treatment kind and joining the ones found with " - ". Each lookup goes through a
 * cache obtained for its lookup type. A missing id or failed lookup leaves that part out. The
 * joined text then fills the resource message named by the parameters.
 */
using System;
using System.Text;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Rule service for PhytoUse sync
	/// </summary>
	public class SyncPhytoUseRuleService : SyncRuleService<PhytoUse, SyncPhytoUseMessageParameters>
	{
		#region Sync

		/// <summary>
		/// Compute the message for the sync
		/// </summary>
		/// <param name="entity">The phytoUse</param>
		/// <param name="syncMessageParameters">The sync parameters</param>
		/// <returns>The message</returns>
		protected override string GetSyncMessage(PhytoUse entity, SyncPhytoUseMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(entity, "phytoUse");
			ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
			// MessageId is checked up front because it is read at the end to fetch the format
			// string.
			ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

			// Starts empty so later parts can be appended; if no phyto name is found, the text
			// begins with the separator, e.g. " - Wheat".
			string myParameter = string.Empty;

			//Get the phyto name if needed
			if (!GuidHelper.IsNullOrEmpty(entity.PhytoId))
			{
				LookupSupply lookupPhyto = new LoadSupplyService().GetSupply(entity.PhytoId, GetLookupCache<LookupSupply>(), connect, businessResult);
				if (lookupPhyto != null)
				{
					myParameter = lookupPhyto.Name;
				}
			}

			// The support id is looked up as a crop only when its kind is Crop; other kinds add
			// nothing.
			if (!GuidHelper.IsNullOrEmpty(entity.PhytoUseSupportId) && entity.PhytoUseSupportKind == PhytoUseSupportKinds.Crop)
			{
				LookupCrop lookupCrop = new LoadListService().GetCrop(entity.PhytoUseSupportId, GetLookupCache<LookupCrop>(), connect, businessResult);
				if (lookupCrop != null)
				{
					myParameter += " - " + lookupCrop.Name;
				}
			}

			if (!GuidHelper.IsNullOrEmpty(entity.PhytoUseTargetId) && entity.PhytoUseTargetKind == PhytoUseTargetKinds.Target)
			{
				LookupTarget lookupTarget = new LoadListService().GetTarget(entity.PhytoUseTargetId, GetLookupCache<LookupTarget>(), businessResult);
				if (lookupTarget != null)
				{
					myParameter += " - " + lookupTarget.Name;
				}
			}

			if (!GuidHelper.IsNullOrEmpty(entity.TreatmentKindId))
			{
				// TreatmentKindId is nullable, so its value is read only after HasValue is
				// confirmed.
				if (entity.TreatmentKindId.HasValue)
				{
					LookupTreatmentKind treatmentKind = new LoadSupplyService().GetTreatmentKind(entity.TreatmentKindId.Value, GetLookupCache<LookupTreatmentKind>(), businessResult);
					if (treatmentKind != null)
					{
						myParameter += " - " + treatmentKind.Name;
					}
				}
			}

			// The joined text is the only format argument; for a phyto named A with crop B and no
			// target or treatment kind, it is "A - B".
			return String.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), myParameter);
		}
		#endregion
	}
}
