/*
 * Fills an action being edited with billable equipment and third-party entries taken from its
 * chosen operation, and reacts to edits of an action's starting date, a supply's PMG and a plot's
 * support. InitOperationProdFacts reads the operation and preloads its motivation. It then makes
 * sure the action's plots are loaded, and adds equipment and thirds only when the action has
 * neither, merging lookup outcomes into the caller's BusinessResult. The change handlers work on
 * CurrentItems.CurrentItem: the date handler moves the ending date and the timeline, the PMG
 * handler recomputes sowing density, and the support handler saves detailed-value flags before a
 * plot's support changes.
 */
using Lanlavik.Data;
using Lanlavik.PV.Core.UIEntityForm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
	public partial class InputActionModule : PVModule<Common.Action.Action, InputAction.ActionView>,
		ICropProvider
	{
		/// <summary>
		/// Initialiser les produits de facturation pour les opéations de 2 types:
		/// 1. Réintégration de la mesure
		/// 2. Défault
		/// </summary>
		private void InitOperationProdFacts(InputAction.ActionView actionView, Guid operationId, Data.BusinessResult businessResult)
		{
			// The whole fill is skipped when the current action is advised.
			if (!IsCurrentActionAdvised)
			{
				// A null view falls back to the current item, so callers may pass null.
				if (actionView == null)
					actionView = CurrentItems.CurrentItem;
				Common.List.Operation.LookupOperation tempOperation = LookupOperationDataProviderDescription.GetEntity(operationId);
				// An unknown operation id ends the method with businessResult untouched.
				if (tempOperation == null)
					return;

				// Reused by each lookup below; it starts empty so the final merge still works when
				// no lookup ran.
				Data.BusinessResult tempBusinessResult = new Data.BusinessResult();

				if (tempOperation.MotivationId.HasValue)
				{
					HashSet<Guid> idsToLoad = new HashSet<Guid>();
					idsToLoad.Add(tempOperation.MotivationId.Value);
					Common.List.Motivation.LookupMotivationFilter motivationFilter = new Common.List.Motivation.LookupMotivationFilter();
					motivationFilter.DataKinds = Common.DataKinds.Full;
					motivationFilter.IdsToLoad = idsToLoad;
					motivationFilter.LoadingLevel = Common.LoadingLevel.Level2;
					// Loads the operation's motivation with full data at level 2, so it is
					// available once assigned to the action below.
					LookupMotivationDataProviderContextDescription.InitEntities(motivationFilter, out tempBusinessResult);
					businessResult.Merge(tempBusinessResult);
				}
				// The operation's motivation is copied only when the action has none, and the
				// motivation comment is cleared with it; an existing motivation is kept.
				if (!actionView.ActionDescription.MotivationId.HasValue)
				{
					actionView.ActionDescription.MotivationId = tempOperation.MotivationId;
					actionView.ActionDescription.MotivationComment = null;
				}

				// Plots are loaded at level 2 only if never loaded; without a first plot carrying
				// a plot id there is nothing to attach equipment or thirds to, so the method
				// stops.
				if (actionView.ActionPlots == null)
					LoadActionDetail(actionView, Common.Action.ActionInfoLevels.Level2, null, businessResult);
				if (EnumerableHelper.IsNullOrEmpty(actionView.ActionPlots) || actionView.ActionPlots[0].PlotId.IsNullOrEmpty())
					return;
				// An action that is not being added has its details reloaded at level None before
				// the plot check is repeated.
				if (!actionView.IsAdding)
					LoadActionDetail(actionView, Common.Action.ActionInfoLevels.None, null, businessResult);
				if (EnumerableHelper.IsNullOrEmpty(actionView.ActionPlots) || actionView.ActionPlots[0].PlotId.IsNullOrEmpty())
					return;
				if (!actionView.IsAdding)
					LoadActionDetail(actionView, Common.Action.ActionInfoLevels.None, null, businessResult);

				// Operation items are added only when the action has no equipment and no thirds,
				// so entries already present are never overwritten; an action holding one third
				// gets no operation equipment either.
				if (EnumerableHelper.IsNullOrEmpty(actionView.ActionEquipments) && EnumerableHelper.IsNullOrEmpty(actionView.ActionThirds))
				{
					if (EnumerableHelper.IsNotNullOrEmpty(tempOperation.OperationEquipments) || EnumerableHelper.IsNotNullOrEmpty(tempOperation.OperationThirds))
					{
						// Empty collections are created so AddEntity below has a target.
						if (actionView.ActionEquipments == null)
							InputAction.ActionView.ActionEquipmentsProperty.CreateViewFromEntity(actionView, new Common.Action.ActionEquipmentCollection());
						if (actionView.ActionThirds == null)
							InputAction.ActionView.ActionThirdsProperty.CreateViewFromEntity(actionView, new Common.Action.ActionThirdCollection());

						// Support ids of all plots, passed to the per-support update calls.
						List<Guid> plotIds = actionView.ActionPlots.Select((plot) => plot.SupportId).ToList();
						// The hash set drops duplicate equipment ids from the operation.
						HashSet<Guid> idsEquipments = new HashSet<Guid>(tempOperation.OperationEquipments.Select((oe) => oe.Id));
						List<Common.Equipment.LookupEquipment> tempEquipments = new List<Common.Equipment.LookupEquipment>();
						if (idsEquipments.Count > 0)
						{
							Equipment.LookupEquipmentDataProvider tempProvider = InstanceFor<Equipment.LookupEquipmentDataProvider>(Equipment.LookupEquipmentDataProvider.Description);
							Common.Equipment.LookupEquipmentFilter filter = new Common.Equipment.LookupEquipmentFilter();
							filter.IdsToLoad = idsEquipments;
							filter.LoadingLevel = Common.LoadingLevel.Level2;
							// Only equipment in the action's farm group is returned, so an
							// operation item outside the group is not added.
							filter.FarmGroupIds = new List<Guid> { actionView.ActionDescription.FarmGroupId };
							tempEquipments = tempProvider.GetEntities(filter,
								out tempBusinessResult).ToList();
							CheckBusinessResult(tempBusinessResult);
						}

						foreach (Common.Equipment.LookupEquipment equipment in tempEquipments)
						{
							// Each equipment found becomes an action equipment whose ProdFactId is
							// the equipment id.
							actionView.ActionEquipments.AddEntity(new Common.Action.ActionEquipment { ProdFactId = equipment.Id, ActionId = actionView.Id });
						}
						// Detailed-value flags are saved before the per-support update for the
						// plots in plotIds.
						actionView.SaveActionProdFactsIsDetailedValues();
						actionView.UpdateActionSupportEquipmentData(plotIds, null, null);
						foreach (InputAction.ActionEquipmentView aeView in actionView.ActionEquipments)
						{
							// Every equipment line gets the action duration as its total quantity,
							// 0 when the duration is unset; a duration of 3.5 gives 3.5.
							aeView.TotalActionQuantity = (decimal)actionView.ActionDescription.Duration.GetValueOrDefault();
						}
						// On failed validation the method returns without EndEdit and without
						// adding any thirds.
						if (!actionView.ActionEquipments.Validate(System.Globalization.CultureInfo.CurrentCulture))
							return;
						actionView.ActionEquipments.EndEdit();
						// A second lookup without the farm-group filter; its outcome is merged
						// into businessResult rather than checked.
						if (idsEquipments.Count > 0)
						{
							Equipment.LookupEquipmentDataProvider tempProvider = LookupEquipmentDataProviderDescription;
							Common.Equipment.LookupEquipmentFilter filter = new Common.Equipment.LookupEquipmentFilter();
							filter.IdsToLoad = idsEquipments;
							filter.LoadingLevel = Common.LoadingLevel.Level2;
							tempProvider.GetEntities(filter, out tempBusinessResult);
							businessResult.Merge(tempBusinessResult);
						}

						// Thirds follow the same pattern as equipment: dedupe ids, look up, add,
						// save flags, update supports, set quantities, validate, end edit.
						HashSet<Guid> idsThird = new HashSet<Guid>(tempOperation.OperationThirds.Select((ot) => ot.Id));
						List<Common.Third.LookupThird> tempThirds = new List<Common.Third.LookupThird>();
						if (idsThird.Any())
						{
							Common.Third.LookupThirdFilter filter = new Common.Third.LookupThirdFilter();
							filter.IdsToLoad = idsThird;
							// Only thirds of the Main or Self categories, outside farmer mode and
							// in the action's farm group, are returned.
							filter.ThirdCategories = Common.Third.ThirdCategories.Main | Common.Third.ThirdCategories.Self;
							filter.LoadingLevel = Common.LoadingLevel.Level2;
							filter.FarmerMode = false;
							filter.FarmGroupIds = new List<Guid> { actionView.ActionDescription.FarmGroupId };
							tempThirds = InstanceFor<Third.LookupThirdDataProvider>(Third.LookupThirdDataProvider.Description).GetEntities(filter,
								out tempBusinessResult).ToList();
							CheckBusinessResult(tempBusinessResult);
						}

						foreach (Common.Third.LookupThird third in tempThirds)
						{
							actionView.ActionThirds.AddEntity(new Common.Action.ActionThird { ProdFactId = third.Id, ActionId = actionView.Id });
						}
						actionView.SaveActionProdFactsIsDetailedValues();
						actionView.UpdateActionSupportThirdData(plotIds, null, null);
						foreach (InputAction.ActionThirdView atView in actionView.ActionThirds)
						{
							atView.TotalActionQuantity = (decimal)actionView.ActionDescription.Duration.GetValueOrDefault();
						}
						// On failed validation the thirds edit is left open and the final merge is
						// skipped.
						if (!actionView.ActionThirds.Validate(System.Globalization.CultureInfo.CurrentCulture))
							return;
						actionView.ActionThirds.EndEdit();
						if (idsThird.Any())
						{
							Common.Third.LookupThirdFilter filter = new Common.Third.LookupThirdFilter();
							filter.IdsToLoad = idsThird;
							filter.ThirdCategories = Common.Third.ThirdCategories.Main | Common.Third.ThirdCategories.Self;
							filter.LoadingLevel = Common.LoadingLevel.Level2;
							filter.FarmerMode = false;
							LookupThirdDataProviderDescription.GetEntities(filter,
								out tempBusinessResult);
							businessResult.Merge(tempBusinessResult);
						}
					}
				}

				// Merges whatever the last lookup left in tempBusinessResult.
				businessResult.Merge(tempBusinessResult);
			}
		}

		/// <summary>
		/// Keeps the ending date and timeline in step with a new starting date, then refreshes
		/// supply coefficients and costs.
		/// </summary>
		private void StartingDateProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Action.ActionDescription, InputAction.ActionDescriptionView, DateTime?> e)
		{
			// The modifying flag is cleared first, whether or not there is a current item.
			IsStartingDateModifying = false;
			InputAction.ActionView actionView = CurrentItems.CurrentItem;
			if (actionView != null)
			{
				// The ending date is adjusted only when IsDatesToTest equals 1.
				if (actionView.IsDatesToTest == 1)
				{
					var oldDate = e.OldValue;
					var currentStartingDate = e.CurrentValue;
					var currentEndingDate = actionView.ActionDescription.EndingDate;

					// Gap in days between the old start and the end, kept so the end can move with
					// the start.
					double? durationInMilliSeconds = null;
					if (oldDate != null && currentEndingDate != null)
					{
						TimeSpan intervalBetweenStartingDateAndEndingDate = currentEndingDate.Value - oldDate.Value;
						durationInMilliSeconds = intervalBetweenStartingDateAndEndingDate.TotalDays;
					}

					// When the old start equalled the end, the end follows the new start: old
					// start and end both on the 5th, new start on the 8th, the end becomes the
					// 8th.
					if (oldDate == currentEndingDate)
					{
						actionView.ActionDescription.BeginEdit();
						actionView.ActionDescription.EndingDate = currentStartingDate;
					}

					// When the start jumps past an end it was before, the end keeps the same gap:
					// old start on the 1st, end on the 4th, new start on the 10th gives an end on
					// the 13th. Comparisons with a null date are false, so a missing date skips
					// this.
					if (oldDate < currentEndingDate && currentStartingDate > currentEndingDate)
					{
						actionView.ActionDescription.BeginEdit();
						actionView.ActionDescription.EndingDate = currentStartingDate.Value.AddDays(durationInMilliSeconds.Value);
					}
				}

				// With a valid range and a new start outside the visible timeline, the timeline is
				// recentred on the new start.
				if (actionView.ActionDescription.StartingDate <= actionView.ActionDescription.EndingDate &&
					e.CurrentValue != null && (e.CurrentValue < TimeLineStartDate || e.CurrentValue > TimeLineEndDate))
					TimeLineCentralDate = e.CurrentValue.Value;

				// Coefficients are refreshed for each distinct supply on the current item.
				if (CurrentItems.CurrentItem.ActionSupplies != null)
					RefreshSuppliesCoefficient(new HashSet<Guid>(CurrentItems.CurrentItem.ActionSupplies.Select((item) => item.ProdFactId)));
			}
			// A cost refresh is requested even when there is no current item.
			OnNeedActionCostsRefreshed();
		}

		private void PmgProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Action.ActionSupply, InputAction.ActionSupplyView, decimal?> e) // Permet de mettre à jour la densité en fonction du pmg
		{
			int unitSowingPond = 1000; // PMG est toujours entrée en g

			Common.Supply.LookupSupply lookupSupply = LookupSupplyDataProviderDescription.GetEntity(e.EntityView.ProdFactId);

			// Only seed supplies get a density; an unknown or non-seed supply leaves it unchanged.
			if (lookupSupply == null || lookupSupply.SupplyCategory != Common.Supply.SupplyCategories.Seed)
				return;

			Common.List.Operation.LookupOperation lookupOperation = LookupOperationDataProviderDescription.GetEntity(e.EntityView.GetActionView().ActionDescription.OperationId);
			Common.List.Unit.LookupUnit lookupUnitPmgUnit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupply.UnitId);

			if (lookupUnitPmgUnit == null)
				return;

			decimal plotUnitConversion = this.PlotUnit.Conversion;
			// Conversion of the PMG unit, scaled by 1000.
			decimal unitPmgConversion = lookupUnitPmgUnit.Conversion * unitSowingPond;
			decimal? densityConversion = LookupUnitDataProviderApplicationDescription.GetUnitConversion(lookupOperation.PMGandDensityUnitId); // [m²] -> [ha] -> ha est l'unité pour le calcul de densité et pmg

			// Any zero or missing conversion skips the update, which also keeps every division
			// below off zero.
			if (plotUnitConversion != 0 && unitPmgConversion != 0 && densityConversion != null && densityConversion != 0)
			{
				// Mass-unit seeds derive density from dose and PMG.
				if (((Common.List.Unit.UnitKinds)lookupUnitPmgUnit.UnitKinds & Common.List.Unit.UnitKinds.Mass) == Common.List.Unit.UnitKinds.Mass)
				{
					if (e.CurrentValue != null && e.CurrentValue != 0)
					{
						// densité (nb grain / m²) = (Dose (en kg ou g de MV) * conversion de l'unité intrant) * concervsion unité PMG / pmg (pmg est en (g / 1000 grains))  
						decimal? densityUnconverted = (e.EntityView.TotalActionRatio / plotUnitConversion * unitPmgConversion) / e.EntityView.Pmg;
						e.EntityView.TotalActionSowingDensity = (densityUnconverted * unitSowingPond) / densityConversion;
					}
					else
					{
						// A cleared PMG clears the density.
						if (e.CurrentValue == null)
							e.EntityView.TotalActionSowingDensity = null;
						else
							e.EntityView.TotalActionSowingDensity = 0; // Retour au cas ou l'utilisateur remet le PMG a 0 (à la place de null) 
					}
				}
				else if (lookupSupply.DoseSeedNumber != 0) // cas des intrants au grains
				{
					// Seed-count supplies skip PMG: ratio 2, plot conversion 1, DoseSeedNumber
					// 500000 and density conversion 10000 give 100.
					e.EntityView.TotalActionSowingDensity = (e.EntityView.TotalActionRatio / plotUnitConversion * lookupSupply.DoseSeedNumber) / densityConversion;
				}
				else
					e.EntityView.TotalActionSowingDensity = 0; // on ne peut pas calcul la densité, l'utilisateur devra la saisir manuellement
			}
		}

		private void SupportIdProperty_Changing(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Common.Action.ActionPlot, InputAction.ActionSupportView<Common.Action.ActionPlot>, Guid> e)
		{
			// Runs before a plot's support id changes, so the current item's detailed-value flags
			// are saved while the old support is still set.
			CurrentItems.CurrentItem.SaveActionProdFactsIsDetailedValues();
		}
	}
}
