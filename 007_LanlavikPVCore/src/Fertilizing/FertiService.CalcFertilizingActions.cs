/*
 * Recalculates fertilizer coefficients and advised doses on farm actions that carry supply lines,
 * saves them, and refreshes plot results; the file also holds small helpers for default fertilizer
 * data, OAD codes and Farmstar varieties. UpdateFertilizingActions calls CalcFertilizingActions.
 * That method clones the actions and loads lookup supplies per harvest year. It then filters the
 * clones down to fertilizer lines and known supports. UpdateActionCoefficients copies freshly
 * computed coefficients onto the caller's original supply lines, and ActionRule.UpdateIntakeDose
 * refreshes the doses. Each step merges into a shared BusinessResult and stops at the first
 * failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Fertilizing.InitFerti;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Fertilizing.Converter;
using static Lanlavik.PV.Common.Fertilizing.FertiPlot;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class FertiService : ServiceBase, IFertiService
	{
		/// <summary>
		/// Returns the caller's own action objects, changed in place, not the clones. Clones are
		/// used only to decide which actions are recalculated and to compute coefficients. Each
		/// returned action appears once. An empty Value with success means nothing was
		/// recalculated.
		/// </summary>
		public BusinessResult<ActionCollection> CalcFertilizingActions(ActionCollection actions, FertiPlotCollection fertiPlots, PlotCollection plots, Boolean isGRCAction = false)
		{
			BusinessResult<ActionCollection> businessResult = new BusinessResult<ActionCollection> { Value = new ActionCollection() };
			// Only actions with at least one supply line take part; if there are none, the method
			// returns a successful, empty collection before loading anything.
			ActionCollection actionWithActionSupplies = new ActionCollection(actions.Where(item => item.ActionSupplies.IsNotNullOrEmpty()));
			if (actionWithActionSupplies.Count <= 0)
			{
				return businessResult;
			}

			// Supply ids are gathered from every action with non-null supplies, so each
			// harvest-year lookup is asked for the full set of ids.
			HashSet<Guid> supplyIdsToLoad = new HashSet<Guid>(actions.Where(item => item.ActionSupplies != null).SelectMany(item => item.ActionSupplies).Select(item => item.ProdFactId));
			Dictionary<Guid, LookupSupplyCollection> fertiLookupSuppliesPerHavestYear = new Dictionary<Guid, LookupSupplyCollection>();

			// One lookup load per distinct harvest year across all actions. This guarantees that
			// the dictionary lookup further down finds every original action's year.
			foreach (Guid harvestYearId in actions.Select(a => a.ActionDescription.HarvestYearId).Distinct())
			{
				BusinessResult<LookupSupplyCollection> fertiLookupSupplies = GetFertiLookupSupplies(supplyIdsToLoad, harvestYearId);
				businessResult.Merge(fertiLookupSupplies);
				if (!businessResult.IsSuccess)
				{
					return businessResult;
				}

				fertiLookupSuppliesPerHavestYear.Add(harvestYearId, fertiLookupSupplies.Value);
			}

			// Cloning keeps the supply and support filtering below from removing lines from the
			// caller's actions.
			ActionCollection clonedActions = new ActionCollection(actionWithActionSupplies.Select(item => item.Clone()));

			//Dans le cas où l'action est liée à une EDT ou à un log de type "Conduite Culturale" on ne considère que les lignes engrais concernées
			//L'EDT peut avoir un engrais et un phyto aux mêmes dates => problème des emplacements dont Id est identique.
			ActionRule.FilterActionsBySupplyIds(clonedActions, new HashSet<Guid>(fertiLookupSuppliesPerHavestYear.SelectMany(s => s.Value).Select(s => s.Id)));
			
			// Supports from both plots and fertilizer plots are combined. When both collections
			// are null or empty, the set stays empty and the support filter is skipped, so no
			// action is narrowed by support.
			HashSet<Guid> supportIds = new HashSet<Guid>();
			if (plots.IsNotNullOrEmpty())
			{
				supportIds.UnionWith(plots.Select(p => p.PlotDescription.SupportId));
			}
			if (fertiPlots.IsNotNullOrEmpty())
			{
				supportIds.UnionWith(fertiPlots.Select(fp => fp.FertiPlotDescription.PlotSupportId));
			}
			if (supportIds.Count > 0)
			{
				ActionRule.FilterActionsBySupportIds(clonedActions, supportIds);
			}

			LoadListService loadList = new LoadListService();
			LookupUnitFilter lookupUnitFilter = new LookupUnitFilter();
			lookupUnitFilter.LoadingLevel = LoadingLevel.Level4;
			LookupUnitCollection units = loadList.LoadUnits(lookupUnitFilter, null, out BusinessResult eventResults);
			businessResult.Merge(eventResults);
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			SettingsService settings = new SettingsService();
			UnitSettings unitSettings = settings.LoadUnit(out eventResults);
			businessResult.Merge(eventResults);
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			// Reads the unit configured for the plot surface kind. LINQ First throws if the
			// settings hold no entry for that kind.
			Guid plotUnitId = unitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(PlotKindSurfaceUnitType.Plot.StringValueOf(), System.Globalization.CultureInfo.InvariantCulture)).UnitId;
			//Unité superficie parcellaire
			LookupUnit plotSurfaceUnit = units.Find(unit => unit.Id == plotUnitId);
			
			// Harvest years are loaded only for actions with supplies. That set covers every
			// action reached in the loop below, because the clones come from that same subset.
			List<Guid> harvestYearIdsCollection = new HashSet<Guid>(actionWithActionSupplies.Select(a => a.ActionDescription.HarvestYearId)).ToList();
			HarvestYearCollection harvestYears = new HarvestYearDalService().LoadHarvestYears(harvestYearIdsCollection, new HarvestYearFilter() { LoadingLevel = LoadingLevel.Level2 }, eventResults);
			businessResult.Merge(eventResults);
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			ActionRule actionRule = new ActionRule();
			foreach (var clonedAction in clonedActions)
			{
				// An action is recalculated only if, after filtering, it still has supplies and
				// plots, and its first supply line has support entries.
				if (!clonedAction.ActionSupplies.IsNullOrEmpty() && !clonedAction.ActionPlots.IsNullOrEmpty() && !clonedAction.ActionSupplies[0].ActionSupportProdFacts.IsNullOrEmpty())
				{
					var actionBeforeChangesRecalc = actions.Find(a => a.Id == clonedAction.Id);

					if (actionBeforeChangesRecalc != null)
					{
						// Guards against adding the same original action twice when clones share
						// an Id.
						if (!businessResult.Value.Select(item => item.Id).Contains(clonedAction.Id))
						{
							businessResult.Value.Add(actionBeforeChangesRecalc);
						}

						// Lookups are chosen by the original action's harvest year, not the
						// clone's.
						LookupSupplyCollection lookupSupplies = fertiLookupSuppliesPerHavestYear[actionBeforeChangesRecalc.ActionDescription.HarvestYearId];

						//Actualisation des coef engrais
						businessResult.Merge(UpdateActionCoefficients(clonedAction, actionBeforeChangesRecalc.ActionSupplies, plots, fertiPlots, lookupSupplies));
						if (!businessResult.IsSuccess)
						{
							return businessResult;
						}

						//Actualisation des doses reconseillées et des optimums sur l'action source et les plots associés
						int harvestYearId = harvestYears.First(hy => hy.Id == actionBeforeChangesRecalc.ActionDescription.HarvestYearId).YearId;
						// Stays null unless this is a GRC recalculation, so UpdateIntakeDose
						// receives supply kinds only in that mode.
						LookupSupplyKindCollection lookupSupplyKindCollection = null;

						if (isGRCAction)
						{
							// Récuperation des unités à jour sur chaque Forme physique de l'engrais
							LoadSupplyService loadSuppService = new LoadSupplyService();
							LookupSupplyKindFilter supplyKindfilter = new LookupSupplyKindFilter();
							supplyKindfilter.LoadingLevel = LoadingLevel.Level2;
							supplyKindfilter.SupplyCategories = SupplyCategories.Fertilizer;
							supplyKindfilter.IdsToLoad = new HashSet<int>(lookupSupplies.Select(s => s.SupplyKindId));
							lookupSupplyKindCollection = loadSuppService.LoadSupplyKinds(supplyKindfilter, out eventResults);
							// Errors from loading supply kinds are merged but do not stop the
							// loop; the dose update still runs with whatever collection was
							// returned.
							businessResult.Merge(eventResults);
						}

						//Mise à jour des doses conseillées et Optimum agronomique
						actionRule.UpdateIntakeDose(actionBeforeChangesRecalc, lookupSupplies, plotSurfaceUnit, units, harvestYearId, isGRCAction, lookupSupplyKindCollection);
					}
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Computes coefficients from the filtered clone and writes them onto the original supply
		/// lines passed in as actionSupplies. An original line is updated only when a computed
		/// entry has the same ProdFactId and SupportId. Lines without a match keep their previous
		/// coefficients.
		/// </summary>
		private BusinessResult UpdateActionCoefficients(Lanlavik.PV.Common.Action.Action clonedAction, ActionSupplyCollection actionSupplies, PlotCollection plots, FertiPlotCollection fertiPlots, LookupSupplyCollection lookupSupplies)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<ActionSupportSupplyCollection> actionSupportSuppliesGetter;
			// Advised actions take coefficients from the reference fertilizer plots. All other
			// statuses use the user's plots.
			if (ActionRule.IsActionAdvised(clonedAction.ActionDescription.ActionStatusId))
			{
				//Récupérer les coefficients sur la base de la parcelle ETK Référence et sur les données de paramètres du service
				actionSupportSuppliesGetter = GetFertiActionCoefficients(clonedAction, fertiPlots, lookupSupplies);
			}
			else
			{
				//Récupérer les coefficients sur la base de la parcelle de la saisie utilisateur et sur les données de paramètres du service
				actionSupportSuppliesGetter = GetUserActionCoefficients(clonedAction, plots, lookupSupplies);
			}
			businessResult.Merge(actionSupportSuppliesGetter);
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			// Despite the loop variable names, these are the original action's supply lines, so
			// the assignments below change the caller's objects.
			foreach (ActionSupply clonedActionSupply in actionSupplies)
			{
				foreach (ActionSupportSupply clonedActionSupportSupply in clonedActionSupply.ActionSupportProdFacts)
				{
					ActionSupportSupply actionSupportSupply = actionSupportSuppliesGetter.Value.Find(item => item.ProdFactId == clonedActionSupportSupply.ProdFactId && item.SupportId == clonedActionSupportSupply.SupportId);

					if (actionSupportSupply != null)
					{
						//Mise à jour des coefficients dans les actions
						foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
						{
							ActionRule.SetFertilizerEquivalenceCoeff(fertiElement, clonedActionSupportSupply, ActionRule.GetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply));
							ActionRule.SetRemainsAfterWinterCoef(fertiElement, clonedActionSupportSupply, ActionRule.GetRemainsAfterWinterCoef(fertiElement, actionSupportSupply));
							ActionRule.SetAutumnAppCoeffUse(fertiElement, clonedActionSupportSupply, ActionRule.GetAutumnAppCoeffUse(fertiElement, actionSupportSupply));
							ActionRule.SetFertilizerContent(fertiElement, clonedActionSupportSupply, ActionRule.GetFertilizerContent(fertiElement, actionSupportSupply));
						}

						// These two values are copied once per support line rather than per
						// element.
						clonedActionSupportSupply.UseApparentCoeffN = actionSupportSupply.UseApparentCoeffN;
						clonedActionSupportSupply.NeutralizingContentCa = actionSupportSupply.NeutralizingContentCa;
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Recalculates the actions, then saves them according to the flags in actionMode. When
		/// both Add and Update are set, both run in that order. Nothing is saved when the
		/// calculation fails or returns no actions. In that case Value stays unset.
		/// </summary>
		public BusinessResult<FertiPlotCollection> UpdateFertilizingActions(ActionCollection actions, PlotCollection plots, FertiPlotCollection fertiPlots, ActionModes actionMode)
		{
			ParameterHelper.CheckNullParameter(actions, "actions");
			BusinessResult<FertiPlotCollection> businessResult = new BusinessResult<FertiPlotCollection>();

			var calcActionResults = CalcFertilizingActions(actions, fertiPlots, plots);
			businessResult.Merge(calcActionResults);
			if (businessResult.IsSuccess && calcActionResults.Value.Any())
			{
				ActionDalService actionDalService = new ActionDalService();

				if ((actionMode & ActionModes.Add) == ActionModes.Add)
				{
					BusinessResult resultToMerge = new BusinessResult();

					// Add runs with invalidation enabled, while Update below runs with
					// NoInvalidation set.
					actionDalService.AddActions(calcActionResults.Value, new ActionFilter { FilterInfoLevels = FilterInfoLevels.Full, NoInvalidation = false }, null, resultToMerge, out _);
					businessResult.Merge(resultToMerge);
				}

				if ((actionMode & ActionModes.Update) == ActionModes.Update)
				{
					BusinessResult resultToMerge = new BusinessResult();
					actionDalService.UpdateActions(calcActionResults.Value, ActionInfoLevels.Action, new ActionFilter { FilterInfoLevels = FilterInfoLevels.Full, NoInvalidation = true }, null, resultToMerge, true);
					businessResult.Merge(resultToMerge);
				}

				// Checks fertilizer content over the ids of every input action, not only the
				// recalculated ones.
				businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(new HashSet<Guid>(actions.Select(a => a.Id))));
				if (businessResult.IsSuccess)
				{
					// Plot results are refreshed only if the saves and the content check all
					// succeeded. The shared businessResult collects any further messages.
					businessResult.Value = UpdateActionPlotResults(calcActionResults.Value, null, fertiPlots, businessResult);
				}
			}

			return businessResult;
		}

		#region Default data ferti

		#region User data methods
		/// <summary>
		/// Chargement des méthodes disponibles pour le renseignement des données utilisateur
		/// </summary>
		/// <returns></returns>
		public BusinessResult<Dictionary<string, List<string>>> LoadFertiUserDataMethods()
		{
			// Returns a map of string keys to lists of method names, loaded directly from the data
			// service.
			return FertiDalService.LoadFertiUserDataMethods();
		}
		#endregion

		#region DuplicateFertiPlots
		public BusinessResult DeleteDuplicateFertiPlots(FertiPlotCollection fertiPlots)
		{
			// Passes null as the second argument and returns the data service result unchanged.
			return FertiDalService.DeleteDuplicateFertiPlots(fertiPlots, null);
		}
		#endregion

		#region Init ferti
		/// <summary>
		/// Runs the init manager with the memorized units, the current engine cast to
		/// BellatroFertiEngine, and the converter. When null is passed for businessResult, a local
		/// result collects the messages and the caller sees only the returned collection. The
		/// collection is returned even when the result holds errors.
		/// </summary>
		private FertiPlotCollection InitFertiPlots(Dictionary<Guid, KeyValuePair<FertiPlot, FertiElements>> fertiElementsOnFertiPlotsToInitialize, ServiceLevel serviceLevel, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(fertiElementsOnFertiPlotsToInitialize, "fertiElementsOnFertiPlotsToInitialize");
			ParameterHelper.CheckNullParameter(serviceLevel, "serviceLevel");
			// Lets callers pass null when they do not need the messages.
			businessResult ??= new BusinessResult();
			InitFertiManager initFertiManager = new InitFertiManager(MemorizedUnits, CurrentFertiEngine as BellatroFertiEngine, FEDConverter);
			BusinessResult<FertiPlotCollection> methodResult = initFertiManager.Execute(fertiElementsOnFertiPlotsToInitialize, serviceLevel);
			businessResult.Merge(methodResult);
			return methodResult.Value;
		}
		#endregion

		#region Structure cultures, variétés dont : OAD
		/// <summary>
		/// Messages from resolving the current third are gathered separately and merged after the
		/// code is read, so Value is set even when that lookup reported errors.
		/// </summary>
		public BusinessResult<string> InitCodeOAD(Guid harvestYearId)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<string> result = new BusinessResult<string>()
			{
				Value = OADDalService.GetCode(harvestYearId, PVContextService.GetCurrentThird(null, businessResult), null)
			};
			result.Merge(businessResult);
			return result;

		}
		/// <summary>
		/// Fills OADFarmstarVariety when the field's national variety matches a Farmstar variety.
		/// For sugar beet it can also set OADVarietyOutletId. The same oadDescription instance is
		/// changed and returned; if the variety list fails to load, it is returned untouched.
		/// </summary>
		public BusinessResult<OADDescription> InitVarietyFarmstar(OADDescription oadDescription, Guid fieldId)
		{
			BusinessResult<OADDescription> businessResult = new BusinessResult<OADDescription>();
			Lanlavik.PV.Core.List.LoadListService loadListService = new Lanlavik.PV.Core.List.LoadListService();

			Lanlavik.PV.Common.List.Crop.LookupFarmstarVarietyFilter filter = new Lanlavik.PV.Common.List.Crop.LookupFarmstarVarietyFilter();
			filter.LoadingLevel = LoadingLevel.Level4;

			var methodResult = loadListService.LoadFarmstarVarieties(filter);
			businessResult.Merge(methodResult);

			if (!businessResult.IsSuccess)
			{
				businessResult.Value = oadDescription;
				return businessResult;
			}

			List<Lanlavik.PV.Common.List.Crop.LookupFarmstarVariety> farmstarVarieties = new List<Lanlavik.PV.Common.List.Crop.LookupFarmstarVariety>();
			// A null variety list is treated as empty, so no variety is matched.
			if (methodResult.Value != null)
			{
				farmstarVarieties = methodResult.Value.ToList();
			}

			BusinessResult loadingResult = new BusinessResult();
			// Both default-data reads share loadingResult, so their errors are reported together
			// at the end without stopping the method.
			Dictionary<Guid, string> fertiPlotCropCodes = FertiDalService.GetDefaultData<string>("FertiPlotCropCode", new List<Guid> { fieldId }, loadingResult);
			Dictionary<Guid, Guid?> plotNationalVarietyIds = FertiDalService.GetDefaultData<Guid?>("PlotNationalVarietyId", new List<Guid> { fieldId }, loadingResult);
			string fertiPlotCropCode = fertiPlotCropCodes.ContainsKey(fieldId) ? fertiPlotCropCodes[fieldId] : null;
			// A missing field entry leaves the variety null, which skips all matching below.
			Guid? plotNationalVarietyId = plotNationalVarietyIds?.ContainsKey(fieldId) == true ? plotNationalVarietyIds[fieldId] : null;

			if (plotNationalVarietyId.HasValue)
			{
				// Matches on the Farmstar variety's nullable VarietyId, skipping entries without
				// one.
				var loadingVariety = farmstarVarieties.Find(item => item.VarietyId != null && item.VarietyId.Value == plotNationalVarietyId.Value);
				if (loadingVariety != null)
				{
					oadDescription.OADFarmstarVariety = loadingVariety.Id;

					// si la culture est BETTERAVE SUCRIERE
					if (fertiPlotCropCode == CropCode.BeetSugar.StringValueOf())
					{
						// RESPONSABLE DE BETTERAVIERE
						Lanlavik.PV.Core.List.LoadListService loadResponsibleService = new Lanlavik.PV.Core.List.LoadListService();
						LookupVarietyOutletFilter varietyOutletFiler = new LookupVarietyOutletFilter();
						varietyOutletFiler.LoadingLevel = LoadingLevel.Level4;
						varietyOutletFiler.FarmstarVarietyId = loadingVariety.Id;

						var varietyOutletFilerResult = loadResponsibleService.LoadVarietyOutlets(varietyOutletFiler);
						loadingResult.Merge(varietyOutletFilerResult);
						// The outlet is set only when exactly one outlet is returned and its Id is
						// 4; with zero or several outlets the field is left as it was.
						if (varietyOutletFilerResult.IsSuccess && varietyOutletFilerResult.Value.Count == 1)
						{
							if (varietyOutletFilerResult.Value[0].Id == 4)
							{
								oadDescription.OADVarietyOutletId = 4;
							}
						}
					}
				}
			}

			// Loading messages are merged before returning, but a failure here does not undo the
			// values already set on oadDescription.
			businessResult.Merge(loadingResult);
			businessResult.Value = oadDescription;

			return businessResult;
		}
		#endregion

		#region Get PlotOAD

		/// <summary>
		/// Méthode qui ne fournit que le plotOAD simple
		/// </summary>
		/// <param name="plotId"></param>
		/// <returns></returns>
		public Guid? GetPlotOAD(Guid plotId)
		{
			// Returns null when loading fails or the plot has no entry. Loading errors are not
			// returned to the caller.
			Guid? OADPlotId = null;
			BusinessResult loadingResult = new BusinessResult();
			Dictionary<Guid, Guid?> plotsOADFertilizingIds = FertiDalService.GetDefaultData<Guid?>("PlotOADFertilizingId", new List<Guid> { plotId }, loadingResult);
			if (loadingResult.IsSuccess)
			{
				OADPlotId = plotsOADFertilizingIds.ContainsKey(plotId) ? plotsOADFertilizingIds[plotId] : null;
			}
			return OADPlotId;
		}

		#endregion

		#endregion

	}
}
