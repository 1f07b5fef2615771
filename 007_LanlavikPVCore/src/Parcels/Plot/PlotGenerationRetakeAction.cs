/*
 * Copies planned actions from matched source plots onto their destination plots in another harvest
 * year, one batch of at most CutThreshold actions per Execute call. Initialize loads the batch
 * with its dependencies and the referenced farm labor date windows. FilterActions drops every
 * entry on an unmatched support. UpdateActions then gives each action a new id, remaps its plots
 * and supports, rescales it to the kept surface, shifts its dates by YearOffset and clears data
 * tied to the old instance. Execute then validates the actions, saves them and recalculates
 * fertilizing. The private dictionaries built by Initialize are read by every later step, and
 * LastActionId can be passed back as lastLoadedId to load the next batch.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using global::Lanlavik.Data;
	using global::Lanlavik.PV.Common;
	using global::Lanlavik.PV.Common.Action;
	using global::Lanlavik.PV.Common.Action.Cuaderno;
	using global::Lanlavik.PV.Common.BusinessFilter;
	using global::Lanlavik.PV.Common.Fertilizing;
	using global::Lanlavik.PV.Common.Loader;
	using global::Lanlavik.PV.Common.Parcels.Plot;
	using global::Lanlavik.PV.Common.Third.FarmLabor;
	using global::Lanlavik.PV.Common.Threshold;
	using global::Lanlavik.PV.Core.Action;
	using global::Lanlavik.PV.Core.Fertilizing;
	using global::Lanlavik.PV.Core.Third.FarmLabor;
	using Action = global::Lanlavik.PV.Common.Action.Action;

	/// <summary>
	/// Plot generation retake action.
	/// </summary>
	public class PlotGenerationRetakeAction
	{
		/// <summary>
		/// Source plot id to destination plot id, built from MatchedPlots in Initialize.
		/// </summary>
		private Dictionary<Guid, Guid> matchedPlotIds;
		/// <summary>
		/// Source support id to destination support id; it is both the filter key in FilterActions
		/// and the remapping table in the Update methods.
		/// </summary>
		private Dictionary<Guid, Guid> matchedSupportIds;
		private ActionCollection actions;
		/// <summary>
		/// Total worked surface of each action as loaded, keyed by its original id, before
		/// unmatched supports are removed; UpdateAction uses it as the denominator when rescaling.
		/// </summary>
		private Dictionary<Guid, decimal> workedSurfaceByActionId;
		/// <summary>
		/// Farm labor id to its (starting date, ending date) window, both optional.
		/// </summary>
		private Dictionary<Guid, Tuple<DateTime?, DateTime?>> farmLaborsById;

		/// <summary>
		/// Gets or sets the business result.
		/// </summary>
		public BusinessResult Br { get; set; }

		/// <summary>
		/// Gets or sets the matched plot ids.
		/// </summary>
		public Dictionary<PlotKey, PlotKey> MatchedPlots { get; set; }

		/// <summary>
		/// Gets or sets the destination harvest year id.
		/// </summary>
		public Guid DestinationHarvestYearId { get; set; }

		/// <summary>
		/// Gets or sets the year offset.
		/// </summary>
		public int YearOffset { get; set; }

		/// <summary>
		/// Gets or sets the threshold value.
		/// </summary>
		public int CutThreshold { get; set; }

		/// <summary>
		/// Gets the last action Id loaded.
		/// </summary>
		public Guid LastActionId { get; private set; }

		/// <summary>
		/// Gets the loaded action(s) count.
		/// After the load, the LoadedActionCount &lt;= CutThreshold
		/// </summary>
		public int LoadedActionCount { get; private set; }

		/// <summary>
		/// Executes a retake action.
		/// </summary>
		/// <param name="lastLoadedId">The last loaded id.</param>
		public void Execute(Guid lastLoadedId)
		{
			// CutThreshold becomes the load threshold value, so zero or a negative batch size is
			// rejected.
			if (this.CutThreshold <= 0)
			{
				throw new NotSupportedException();
			}

			// False means a load failed and the errors are in Br. An empty batch still returns
			// true and runs through to saving nothing.
			if (!this.Initialize(lastLoadedId))
			{
				return;
			}

			this.FilterActions();
			this.UpdateActions();

			BusinessResult checkBr;
			ActionRuleService actionRuleService = new ActionRuleService();
			// Nothing is saved unless the rule check passes; its errors are merged into the same
			// Br the caller reads.
			actionRuleService.CheckActions(this.actions, null, out checkBr, false);
			this.Br.Merge(checkBr);
			if (!this.Br.IsSuccess)
			{
				return;
			}

			int returnValue;
			ActionDalService actionDalService = new ActionDalService();
			actionDalService.AddActions(this.actions, new ActionFilter { FilterInfoLevels = FilterInfoLevels.Actions | FilterInfoLevels.Dependencies }, null, this.Br, out returnValue);
			if (!this.Br.IsSuccess)
			{
				return;
			}

			FertiService fertiService = new FertiService();
			ActionCollection actionsWithSupply = new ActionCollection();
			// Only actions that still have supplies are handed to the fertilizing recalculation.
			foreach (Action action in this.actions.Where(item => item.ActionSupplies.IsNotNullOrEmpty()))
			{
				actionsWithSupply.Add(action);
			}

			BusinessResult<FertiPlotCollection> fertiPlotresult = fertiService.UpdateFertilizingActions(actionsWithSupply, null, null, ActionModes.Calc);
			this.Br.Merge(fertiPlotresult);
		}

		private bool Initialize(Guid lastLoadedId)
		{
			this.Br = new BusinessResult();
			// ToDictionary throws if two entries in MatchedPlots share a source plot id, and the
			// next line throws likewise for a shared source support id.
			this.matchedPlotIds = this.MatchedPlots.ToDictionary(k => k.Key.PlotId, v => v.Value.PlotId);
			this.matchedSupportIds = this.MatchedPlots.ToDictionary(k => k.Key.SupportId, v => v.Value.SupportId);

			ActionInfoLevels actionInfoLevels = ActionInfoLevels.ActionPlots | ActionInfoLevels.ActionSupplies | ActionInfoLevels.ActionThird | ActionInfoLevels.ActionEquipments | ActionInfoLevels.ActionHarvests;
			// Loads only planned actions on the matched source plots, at most CutThreshold of
			// them, continuing after lastLoadedId.
			ActionFilter actionFilter = new ActionFilter
			{
				LoadingType = LoadingType.Action,
				PlotIds = this.matchedPlotIds.Keys.ToList(),
				InputThreshold = new Threshold { Value = this.CutThreshold, BlockValue = 1 },
				LastLoadedId = lastLoadedId,
				ActionFilterSettings = new ActionFilterSettings
				{
					ActionStatuses = ActionStatuses.Planned,
				},
			};

			ActionDalService actionDalService = new ActionDalService();
			this.actions = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Dependency, actionInfoLevels, actionFilter, null, this.Br);
			if (!this.Br.IsSuccess)
			{
				return false;
			}

			// Both values describe the batch as loaded, before FilterActions drops any actions;
			// LastActionId is Guid.Empty when nothing was loaded.
			this.LoadedActionCount = this.actions.Count;
			this.LastActionId = this.actions.Any() ? this.actions.Last().Id : Guid.Empty;
			this.workedSurfaceByActionId = this.actions.ToDictionary(item => item.Id, item => item.ActionPlots.Sum(support => support.WorkedSurface));

			FarmLaborFilter filter = new FarmLaborFilter
			{
				LoadingLevel = LoadingLevel.Root,
				FarmLaborInfoLevels = FarmLaborInfoLevels.Description,
				RespectThreshold = false,
			};

			FarmLaborDalService farmLaborDalService = new FarmLaborDalService();
			// Only the farm labors referenced by the actions' third entries are loaded, each id
			// once.
			FarmLaborCollection farmLabors = farmLaborDalService.LoadFarmLabors(
				filter,
				this.actions.SelectMany(item => item.ActionThirds).Select(item => item.ProdFactId).Distinct().ToList(),
				this.Br);

			if (!this.Br.IsSuccess)
			{
				return false;
			}

			this.farmLaborsById = farmLabors.ToDictionary(item => item.Id, item => new Tuple<DateTime?, DateTime?>(item.Description.StartingDate, item.Description.EndingDate));

			return true;
		}

		private void FilterActions()
		{
			foreach (Action action in this.actions)
			{
				// Every entry whose support has no match is removed, so the later Update methods
				// can index matchedSupportIds without a missing key.
				action.ActionPlots.RemoveAll(item => !this.matchedSupportIds.ContainsKey(item.SupportId));

				foreach (ActionSupply supply in action.ActionSupplies)
				{
					supply.ActionSupportProdFacts.RemoveAll(item => !this.matchedSupportIds.ContainsKey(item.SupportId));
				}

				foreach (ActionThird third in action.ActionThirds)
				{
					third.ActionSupportProdFacts.RemoveAll(item => !this.matchedSupportIds.ContainsKey(item.SupportId));
				}

				foreach (ActionEquipment equipment in action.ActionEquipments)
				{
					equipment.ActionSupportProdFacts.RemoveAll(item => !this.matchedSupportIds.ContainsKey(item.SupportId));
				}

				foreach (ActionHarvest harvest in action.ActionHarvests)
				{
					harvest.ActionSupportProdFacts.RemoveAll(item => !this.matchedSupportIds.ContainsKey(item.SupportId));
				}
			}

			// An action left with no plot at all is not copied.
			this.actions.RemoveAll(item => !item.ActionPlots.Any());
		}

		private void UpdateActions()
		{
			foreach (Action action in this.actions)
			{
				// UpdateAction must come first, because it assigns the new action id and shifted
				// starting date that the later steps read.
				this.UpdateAction(action);
				this.UpdatePlots(action);
				this.UpdateSupplies(action);
				this.UpdateFarmLabors(action);
				this.UpdateEquipments(action);
				this.UpdateHarvests(action);
				UpdateCuadernoAction(action);
			}

			// Records the last user modification on every copied action with origin Import.
			ActionRuleService.SetLastUserModification(this.actions, true, ActionOrigins.Import);
		}

		private void UpdateAction(Action action)
		{
			// Duration and drench volume are scaled by the kept share of the surface. For example,
			// 4 of 10 hectares kept and a duration of 50 gives 4 * 50 / 10 = 20; the int cast
			// truncates any fraction.
			decimal selectedArea = action.ActionPlots.Sum(item => item.WorkedSurface);

			if (action.ActionDescription.Duration != null)
			{
				action.ActionDescription.Duration = (int)(selectedArea * action.ActionDescription.Duration.Value / this.workedSurfaceByActionId[action.Id]);
			}

			action.ActionDescription.DrenchVolume = selectedArea * action.ActionDescription.DrenchVolume / this.workedSurfaceByActionId[action.Id];
			// The new id is assigned only after both lookups above, which still need the original
			// id to find the loaded surface.
			action.Id = Guid.NewGuid();
			action.ActionDescription.ActionStatusId = 2;
			action.ActionDescription.HarvestYearId = this.DestinationHarvestYearId;
			action.ActionDescription.IsBellatroPreco = (short)0;
			action.ActionDescription.IsDiagPhytoExcluded = false;
			action.ActionDescription.DiagPhytoExcludedDate = null;
			action.ActionDescription.DiagPhytoExcludedUserId = null;
			action.ActionDescription.SourceId = null;

			if (action.ActionDescription.StartingDate != null)
			{
				// AddYears moves a 29 February to 28 February when the target year is not a leap
				// year.
				action.ActionDescription.StartingDate = action.ActionDescription.StartingDate.Value.AddYears(this.YearOffset);
			}

			if (action.ActionDescription.EndingDate != null)
			{
				action.ActionDescription.EndingDate = action.ActionDescription.EndingDate.Value.AddYears(this.YearOffset);
			}

			action.ActionDescription.StartTime = null;
			action.ActionDescription.FinishTime = null;

			// Weather, comment and agronomist data belong to the source action and are reset for
			// the copy.
			action.ActionWeather = ActionRule.InitializeActionWeatherDefaultValues();
			action.ActionDescription.Comment = null;
			action.ActionDescription.AgronomistThirdId = null;
			action.ActionDescription.AgronomicJustification = null;
		}

		private void UpdatePlots(Action action)
		{
			foreach (ActionPlot actionPlot in action.ActionPlots)
			{
				actionPlot.ActionId = action.Id;
				// A remaining plot's id must be a key in matchedPlotIds, or this indexer throws
				// KeyNotFoundException.
				actionPlot.SupportId = this.matchedSupportIds[actionPlot.SupportId];
				actionPlot.PlotId = this.matchedPlotIds[actionPlot.PlotId];
				actionPlot.Comment = null;
			}
		}

		private void UpdateSupplies(Action action)
		{
			foreach (ActionSupply supply in action.ActionSupplies)
			{
				supply.ActionId = action.Id;
				// Batch numbers are cleared instead of being carried over to the copy.
				supply.ActionSupplyBatchNumberIds = null;
				supply.Comment = null;

				foreach (ActionSupportSupply supportSupply in supply.ActionSupportProdFacts)
				{
					supportSupply.SupportId = this.matchedSupportIds[supportSupply.SupportId];
				}
			}
		}

		private void UpdateFarmLabors(Action action)
		{
			// Drops a third only when its farm labor was loaded and is unavailable on the already
			// shifted starting date; thirds with no loaded labor are kept.
			action.ActionThirds.RemoveAll(item =>
				this.farmLaborsById.ContainsKey(item.ProdFactId) &&
				!IsAvailableFarmLabor(action.ActionDescription.StartingDate, this.farmLaborsById[item.ProdFactId].Item1, this.farmLaborsById[item.ProdFactId].Item2));

			foreach (ActionThird third in action.ActionThirds)
			{
				third.ActionId = action.Id;
				foreach (ActionSupportThird supportThird in third.ActionSupportProdFacts)
				{
					supportThird.SupportId = this.matchedSupportIds[supportThird.SupportId];
				}
			}
		}

		private void UpdateEquipments(Action action)
		{
			foreach (ActionEquipment equipment in action.ActionEquipments)
			{
				equipment.ActionId = action.Id;
				foreach (ActionSupportEquipment supportEquipment in equipment.ActionSupportProdFacts)
				{
					supportEquipment.SupportId = this.matchedSupportIds[supportEquipment.SupportId];
				}
			}
		}

		private void UpdateHarvests(Action action)
		{
			foreach (ActionHarvest harvest in action.ActionHarvests)
			{
				harvest.ActionId = action.Id;
				foreach (ActionSupportHarvest supportHarvest in harvest.ActionSupportProdFacts)
				{
					supportHarvest.SupportId = this.matchedSupportIds[supportHarvest.SupportId];
					// Each harvest support gets exactly one new movement, built from the new
					// action id and remapped support and carrying the same quantity.
					var item = new HarvestMovement();
					HarvestMovementRule.InitializeDefaultValues(item, supportHarvest.UnitId, action.Id, supportHarvest.ProdFactId, supportHarvest.SupportId);
					item.Quantity = supportHarvest.Quantity;
					supportHarvest.HarvestMovements = new HarvestMovementCollection { item };
				}
			}
		}

		private static void UpdateCuadernoAction(Action action)
		{
			// An existing Cuaderno record is replaced by a new empty one, and a null one stays
			// null.
			if (action.CuadernoAction is not null)
			{
				action.CuadernoAction = new CuadernoAction();
			}
		}

		private static bool IsAvailableFarmLabor(DateTime? actionDate, DateTime? startingDate, DateTime? endingDate)
		{
			// With no action date there is nothing to test, so the labor counts as available.
			if (!actionDate.HasValue)
			{
				return true;
			}

			// A missing starting or ending date leaves that side of the window open.
			if (startingDate.HasValue && startingDate.Value.IsGreaterThan(actionDate.Value))
			{
				return false;
			}

			if (endingDate.HasValue && endingDate.Value.IsLessThan(actionDate.Value))
			{
				return false;
			}

			return true;
		}
	}
}
