/*
 * Exposes average-livestock operations as a service and hands the data work to
 * AverageLivestockDalService. Add and update follow the same sequence: the unicity check from
 * AverageLivestockRuleService, then AverageLivestockRule.DeleteUnusedFortnightMeadowPresence on
 * the entity, then a save only when no violation was recorded. Both return a fresh BusinessResult
 * through an out parameter. Load, delete and generation go straight to the DAL, and generation is
 * reduced to a count.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
	public class InputAverageLivestockService : ServiceBase, IInputAverageLivestockService
	{
		/// <summary>
		/// Ajoute l'AverageLivestock spécifié et l'ensemble des contrôles
		/// </summary>
		public void AddAverageLivestock(Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock averageLivestock, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(averageLivestock, "averageLivestock");
			// Created here and passed to the check, so the save decision below sees each violation
			// the check added, including any added by its SQL error handling.
			businessResult = new BusinessResult();

			AverageLivestockRuleService service = new AverageLivestockRuleService();
			service.CheckAverageLivestockUnicity(averageLivestock, businessResult);

			// Called even when the check found a duplicate, before the save decision.
			AverageLivestockRule.DeleteUnusedFortnightMeadowPresence(averageLivestock);

			if (!businessResult.HasViolations())
			{
				AverageLivestockDalService cropSeasonDalService = new AverageLivestockDalService();

				// The entity is wrapped in a one-item collection. Add uses a new empty filter and
				// passes null as the third argument.
				cropSeasonDalService.AddAverageLivestocks(new AverageLivestockFilter(), new AverageLivestockCollection() { averageLivestock }, null, businessResult);
			}
		}

		/// <summary>
		/// Charge la collection d'AverageLivestocks correspondant aux paramètres fournis dans le filtre
		/// </summary>
		public BusinessResult<LoadAverageLivestockResult> LoadAverageLivestocks(AverageLivestockFilter filter)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			ParameterHelper.CheckNullParameter(filter.DefaultFilterSettings, "filter.DefaultFilterSettings");

			// Turns RespectThreshold off on the caller's own filter object, whatever value the
			// caller set.
			filter.RespectThreshold = false;

			AverageLivestockDalService averageLivestockDalService = new AverageLivestockDalService();
			return averageLivestockDalService.LoadAverageLivestocks(filter);
		}

		/// <summary>
		/// Modifie l'AverageLivestock spécifié et l'ensemble des contrôles
		/// </summary>
		public void UpdateAverageLivestock(AverageLivestockFilter averageLivestockFilter, Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock averageLivestock, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(averageLivestock, "averageLivestock");
			businessResult = new BusinessResult();

			AverageLivestockRuleService service = new AverageLivestockRuleService();
			service.CheckAverageLivestockUnicity(averageLivestock, businessResult);

			AverageLivestockRule.DeleteUnusedFortnightMeadowPresence(averageLivestock);

			if (!businessResult.HasViolations())
			{
				AverageLivestockDalService cropSeasonDalService = new AverageLivestockDalService();

				// Unlike add, update passes the caller's filter through to the DAL.
				cropSeasonDalService.UpdateAverageLivestocks(averageLivestockFilter, new AverageLivestockCollection() { averageLivestock }, businessResult);
			}
		}

		/// <summary>
		/// Supprime les AverageLivestocks spécifiés
		/// </summary>
		public void DeleteAverageLivestocks(List<Guid> averageLivestockIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(averageLivestockIds, "averageLivestockIds");

			businessResult = new BusinessResult();

			AverageLivestockDalService averageLivestockDalService = new AverageLivestockDalService();

			// Deletion goes to the DAL without the unicity check that add and update run.
			averageLivestockDalService.DeleteAverageLivestocks(new AverageLivestockFilter(), averageLivestockIds, businessResult);
		}

		/// <summary>
		/// Provoque la génération automatique des cheptels moyens 
		/// </summary>
		/// <param name="defaultFilterSettings">defaultFilterSettings.</param>
		/// <param name="currentHarvestYearId">Id de l'exercice en cours.</param>
		public BusinessResult<int> GenerateAverageLivestocks(DefaultFilterSettings defaultFilterSettings, Guid currentHarvestYearId)
		{
			ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");

			AverageLivestockDalService averageLivestockDalService = new AverageLivestockDalService();

			BusinessResult<AverageLivestockCollection> averageLivestockCollectionResult = averageLivestockDalService.GenerateAverageLivestocks(defaultFilterSettings, currentHarvestYearId);
			BusinessResult<int> result = new BusinessResult<int>();
			// Merges the generation result into the new int result, whose value then holds only
			// the count.
			result.Merge(averageLivestockCollectionResult);
			// A null or empty collection gives 0; otherwise the count is used, so three generated
			// records give 3.
			result.Value = averageLivestockCollectionResult.Value.IsNullOrEmpty() ? 0 : averageLivestockCollectionResult.Value.Count;

			return result;
		}
	}
}
