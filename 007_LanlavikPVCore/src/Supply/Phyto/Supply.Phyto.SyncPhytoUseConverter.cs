/*
 * Turns phyto uses into JsonUse records for synchronisation, each tagged with a sync status. The
 * public Convert sends added uses, then updated uses, then deleted ids through the private
 * Convert, so the list keeps that order. A deleted id becomes a new PhytoUse that holds only that
 * Id, so its other fields are whatever PhytoUse gives by default.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Supply.Phyto;

// ReSharper disable once CheckNamespace
namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Convertisseur de classe de synchronisation pour les usages
	/// </summary>
	public static class SyncPhytoUseConverter
	{
		#region Methods

		/// <summary>
		/// Permet de convertir un usage phyto en JsonUse
		/// </summary>
		/// <param name="phytoUse">Usage phyto</param>
		/// <param name="syncStatus">Status de synchronisation</param>
		/// <returns>Usage converti</returns>
		private static JsonUse Convert(PhytoUse phytoUse, string syncStatus)
		{
			JsonUse retour = new JsonUse();
			// The "B" format writes each Guid in braces, as
			// {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}. The nullable ids below use the same format,
			// or stay null.
			retour.Id = phytoUse.Id.ToString("B");
			retour.CropId = phytoUse.PhytoUseSupportId.ToString("B");
			// A null maximum number of applications is sent as 0, not left out.
			retour.ApplicationMaxCount = phytoUse.ApplicationMaxNumber == null ? 0 : (int)phytoUse.ApplicationMaxNumber;
			retour.EndOfUseDate = JSONHelper.GetIsoFormatDate(phytoUse.WithdrawalDate);
			retour.NtaId = phytoUse.ZNTAquaKindId == null ? null : ((Guid)phytoUse.ZNTAquaKindId).ToString("B");
			retour.ZNTResidentKindId = phytoUse.ZNTResidentKindId == null ? null : ((Guid)phytoUse.ZNTResidentKindId).ToString("B");
			retour.SupplyId = phytoUse.PhytoId.ToString("B");
			retour.TargetId = phytoUse.PhytoUseTargetId.ToString("B");
			retour.TreatmentKindId = phytoUse.TreatmentKindId == null ? null : ((Guid)phytoUse.TreatmentKindId).ToString("B");
			// CropId and TargetId always take the raw support and target ids. These two flags
			// carry whether the use applies to all crops or all targets.
			retour.AllCrops = phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.Global;
			retour.AllTargets = phytoUse.PhytoUseTargetKind == PhytoUseTargetKinds.Global;
			retour.SyncStatus = syncStatus;
			retour.DenominatorUnitId = phytoUse.DenominatorUnitId.ToString("B");
			if (phytoUse.MinimalDose != null)
				retour.MinimalDose = phytoUse.MinimalDose ?? null;
			retour.ApprovalDose = phytoUse.ApprovedDose;
			retour.Cautions = phytoUse.Cautions;
			retour.DAR = phytoUse.DAR;
			retour.MinimalDose = phytoUse.MinimalDose;
			retour.NationalId = phytoUse.NationalId == null ? null : ((Guid)phytoUse.NationalId).ToString("B");
			return retour;
		}

		/// <summary>
		/// Convertisseur d'usages
		/// </summary>
		/// <param name="addedPhytos">Usages ajoutés</param>
		/// <param name="updatedPhytos">Usages modifiés</param>
		/// <param name="deletedPhytoIds">Identifiants des usages supprimés</param>
		/// <returns>Liste des usages convertis</returns>
		public static List<JsonUse> Convert(IEnumerable<PhytoUse> addedPhytos, IEnumerable<PhytoUse> updatedPhytos, IEnumerable<Guid> deletedPhytoIds)
		{
			List<JsonUse> retour = new List<JsonUse>();

			foreach (var phytoUse in addedPhytos)
			{
				retour.Add(Convert(phytoUse, SPSyncStatus.Added));
			}
			foreach (var phytoUse in updatedPhytos)
			{
				retour.Add(Convert(phytoUse, SPSyncStatus.Updated));
			}
			foreach (var phytoUseId in deletedPhytoIds)
			{
				// The record for a deleted id carries that id and the Deleted status.
				PhytoUse phytoUse = new PhytoUse()
				{
					Id = phytoUseId
				};
				retour.Add(Convert(phytoUse, SPSyncStatus.Deleted));
			}
			return retour;
		}

		#endregion
	}
}
