using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
	public sealed class StartingDateChecker
	{
		/// <summary>
		/// Action status
		/// </summary>
		public ActionStatuses ActionStatus { get; set; }

		/// <summary>
		/// Date de début de l'action
		/// </summary>
		public DateTime? StartingDate { get; set; }

		/// <summary>
		/// Liste de parcelles.
		/// </summary>
		public IEnumerable<LookupPlot> Plots { get; set; }

		/// <summary>
		/// Détermine si l'opération est de type récolte
		/// </summary>
		public bool IsHarvestOperation { get; set; }

		/// <summary>
		/// Fournisseur de données des espèces culturales.
		/// </summary>
		public ICropProvider CropProvider { get; set; }

		/// <summary>
		/// Détermine si l'opération est de type post-traitement.
		/// </summary>
		public bool IsPostTreatment { get; set; }

		/// <summary>
		/// Résultat.
		/// </summary>
		public bool Result { get; set; }

		/// <summary>
		/// Exécute la présente vérification.
		/// </summary>
		public void Execute()
		{
			// Vérifie les prérequis.
			if (Plots == null)
			{
				throw new InvalidOperationException("Plots should be set");
			}
			if (CropProvider == null)
			{
				throw new InvalidOperationException("CropProvider should be set");
			}
			// Précondition.
			// Il faut qu'au moins une parcelle soit passée.
			Result = true;
			// No plots means nothing to compare, so the result stays true.
			if (!Plots.Any())
			{
				return;
			}
			// Deuxième précondition.
			// Pas dépendant d'une parcelle ou culture mais d'une action globale.
			if (IsPostTreatment)
			{
				return;
			}
			// On regarde si il y a un ou plusieurs espèces culturales pérenne.
			IEnumerable<Guid> perennialCropIds = GetPerennialCrops(Plots.Where(plot => !GuidHelper.IsNullOrEmpty(plot.CropId)).Select(plot => plot.CropId)).Select(crop => crop.Id);
			// True only when every plot has a perennial crop; a crop returned once for several
			// plots would make the counts differ.
			bool hasOnlyPerennialCrops = perennialCropIds.Count() == Plots.Count();
			// Récupère la date la plus petite dans une collection de parcelles.
			DateTime? harvestingDate = GetSmallestHarvestingDate(Plots.Where(p => !perennialCropIds.Contains(p.CropId)));
			// Vérification de la validité de la date de l'action.
			Result = IsStartingDateValid(harvestingDate, hasOnlyPerennialCrops);
		}

		/// <summary>
		/// Retourne les espèces cultivées pérenne.
		/// </summary>
		/// <param name="cropIds"> Collection d'espèces culturales.</param>
		/// <returns>Collection de LookupCrop.</returns>
		private IEnumerable<LookupCrop> GetPerennialCrops(IEnumerable<Guid> cropIds)
		{
			return CropProvider.GetCrops(cropIds).Where(crop => crop.IsPerennial == 1);
		}

		/// <summary>
		/// Retourne la date la plus petite d'une collection de parcelles.
		/// </summary>
		/// <param name="plots">Collection de parcelles.</param>
		/// <returns>Date la plus petite.</returns>
		private DateTime? GetSmallestHarvestingDate(IEnumerable<LookupPlot> plots)
		{
			DateTime? harvestingDate = null;
			foreach (LookupPlot plot in plots)
			{
				DateTime? tempDate = null;
				// Advised actions read the ferti description's harvest date only; the others
				// prefer the actual harvest date, then the estimated one.
				if (ActionStatus == ActionStatuses.Advised)
				{
					tempDate = plot.FertiDescription.HarvestingDate;
				}
				else if (plot.HarvestingDate.HasValue)
				{
					tempDate = plot.HarvestingDate.Value;
				}
				else if (plot.EstimatedHarvestDate.HasValue)
				{
					tempDate = plot.EstimatedHarvestDate.Value;
				}

				if (tempDate.HasValue)
				{
					if (!harvestingDate.HasValue)
					{
						harvestingDate = tempDate.Value;
					}
					else if (Nullable.Compare(harvestingDate, tempDate) == 1)
					{
						harvestingDate = tempDate.Value;
					}
				}
			}

			return harvestingDate;
		}

		/// <summary>
		/// Tester les dates de l'action par rapport à la date de récolte des parcelles.
		/// </summary>
		/// <param name="harvestingDate">Date de récolte.</param>
		/// <param name="hasOnlyPerennialCrops">La culture est-elle pérenne.</param>
		/// <returns>True si la date est valide, False sinon.</returns>
		private bool IsStartingDateValid(DateTime? harvestingDate, bool hasOnlyPerennialCrops)
		{
			if (hasOnlyPerennialCrops) return true;

			// Condition pour exclure les opérations de type récolte.
			if (IsHarvestOperation) return true;

			// With no harvest date or no starting date there is nothing to compare, so the date is
			// accepted.
			if (!harvestingDate.HasValue || !StartingDate.HasValue) return true;

			const int DELAY = 30; // Nombre de jours de retard autorisés pour planifier une action.

			// Compared by day: harvest on 1 June allows a start up to 1 July, and 2 July is
			// rejected.
			return DateHelper.ComparesDates(StartingDate, harvestingDate.Value.AddDays(DELAY), DateComparisonType.Day) != 1;
		}
	}
}
