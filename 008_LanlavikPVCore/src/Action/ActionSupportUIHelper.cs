/*
 * Keeps the operation ("action") lists of support views in step with the data. It loads each
 * support's operations into its view, computes per-operation costs and a plot total for plot
 * views, and loads the lookup lists those operations refer to. It also updates or clears views
 * after operations are deleted. Cost conversion reads the AmountKind property, which is loaded
 * lazily from user settings and which ComputeActionCosts overwrites before converting any cost.
 * LoadActionData drives the flow: it assigns the sorted operations, computes costs for plot
 * modules, raises the caller's property callback, and finally requests lookups for the collected
 * operation, plot and supply ids.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Economic.Action;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
	public class ActionSupportUIHelper
	{
		/// <summary>
		/// Callback that LoadActionData calls once for each matched view, after its operations are
		/// assigned and costs computed, and before the view's current operation moves to the first
		/// one.
		/// </summary>
		public delegate void RaiseActionPropertyDelegate(IActionSupportInfo view);
		/// <summary>
		/// AmountKind.None means the kind has not been read yet; the AmountKind getter fills it
		/// from the settings on first use.
		/// </summary>
		private AmountKind _amountKind;

		public ActionSupportUIHelper()
		{
		}

		/// <summary>
		/// Only items whose SupportId appears in an ActionPlot of a deleted operation are
		/// inspected. For example, deleting an operation spread over supports S1 and S2 touches
		/// only the S1 and S2 items. The Actions view is refreshed only when RemoveAll actually
		/// removed something.
		/// </summary>
		public void UpdateActionDetail<TEntityView>(System.Collections.ObjectModel.ReadOnlyCollection<ActionView> deleteItems, Lanlavik.Windows.Data.ListView<TEntityView> currentItems) where TEntityView : IActionSupportInfo
		{
			List<Guid> deletedActionIds = deleteItems.Select((action) => action.Id).ToList();
			// Flattens the ActionPlots of every deleted operation into their SupportId values;
			// duplicates are harmless because the list is only used with Contains.
			List<Guid> actionplotIds = deleteItems.SelectMany((selectedItem) => selectedItem.Entity.ActionPlots, (selectedItem, actionPlot) => actionPlot.SupportId).ToList();

			// delete unused actionS that belongs to the deleted ACTION
			foreach (var item in currentItems.Where((item) => actionplotIds.Contains(item.SupportId)).ToList())
			{
				IActionSupportInfo info = item;
				if (info.Actions != null)
				{
					int res = info.EntityActions.RemoveAll((action) => deletedActionIds.Contains(action.Id));
					if (res > 0)
					{
						info.Actions.Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Unlike UpdateActionDetail, this checks every current item regardless of support, and
		/// drops the whole operation collection of any item that shows one of the given operations.
		/// </summary>
		public static void UpdateActionDetailAfterSupportRemoved<TEntityView>(System.Collections.ObjectModel.ReadOnlyCollection<ActionView> deleteItems, Lanlavik.Windows.Data.ListView<TEntityView>
			 currentItems) where TEntityView : IActionSupportInfo
		{
			List<Guid> modifiedActionIds = deleteItems.Select((action) => action.Id).ToList();

			foreach (var item in currentItems)
			{
				if (item.Actions != null)
				{
					if (item.Actions.Any((action) => modifiedActionIds.Contains(action.Id)))
					{
						// Clears the whole operation list of any support that shows a removed
						// operation, so it has to be reloaded. The current item, if any, is
						// refreshed below.
						item.EntityActions = null;
					};
				}
			}

			// Only the current item is refreshed here; other items whose collection was cleared
			// are left as they are.
			if (currentItems.CurrentItem != null)
			{
				currentItems.CurrentItem.Refresh();
			}
		}

		/// <summary>
		/// Conditions de mise à jour commune update, duplicate, split action 
		/// Select sur le detail item d'une action selectionnée ou sur les 2 items
		/// </summary>
		public static bool CanUpdateOrDuplicateOrSplitAction(IActionSupportInfo actionSupportInfo)
		{
			bool canUpdateOrDuplicateOrSplitAction = false;
			if (actionSupportInfo != null && actionSupportInfo.Actions != null)
			{
				// True when exactly one operation is selected, or when none is selected but a
				// current operation exists; two or more selections give false, as does a null info
				// or a null Actions view.
				if (actionSupportInfo.Actions.SelectedItems.Count == 1
				   || (actionSupportInfo.Actions.CurrentItem != null && actionSupportInfo.Actions.SelectedItems.Count == 0))
				{
					canUpdateOrDuplicateOrSplitAction = true;
				}
			}

			return canUpdateOrDuplicateOrSplitAction;
		}

		/// <summary>
		/// Does nothing unless the incoming result is successful and there is at least one plot
		/// key. Each key is matched to the view whose ActionPlotId equals it, while the operation,
		/// plot and supply ids of its operations are collected for the lookup load at the end.
		/// </summary>
		public void LoadActionData<TEntity, TEntityView, TModule>(Dictionary<Guid, ActionCollection> plots, RaiseActionPropertyDelegate raiseActionsProperty, Guid currentHarvestYearId, PlotInfoLevels plotInfoLevels, TModule module, Lanlavik.Data.BusinessResult businessResult) where TEntity : class where TEntityView : Lanlavik.Windows.Data.EntityViewBase<TEntity>, IActionSupportInfo where TModule : Lanlavik.PV.Core.UIEntityForm.PVModule<TEntity, TEntityView>
		{
			if (businessResult.IsSuccess && plots.Any())
			{
				HashSet<Guid> operationIds = new HashSet<Guid>();
				HashSet<Guid> plotIds = new HashSet<Guid>();
				HashSet<Guid> supplyIds = new HashSet<Guid>();

				BusinessResult<ActionCostColumnValue> newBusinessResult = new BusinessResult<ActionCostColumnValue>();

				foreach (KeyValuePair<Guid, ActionCollection> plot in plots)
				{
					AddItemsToCollections(operationIds, plotIds, supplyIds, plot);

					// TEntityView already implements IActionSupportInfo, so the cast yields null
					// only when no current item matches the key.
					var plotview = module.CurrentItems.FirstOrDefault((currentItem) =>
					{
						return currentItem.ActionPlotId == plot.Key;
					}) as IActionSupportInfo;

					if (plotview != null)
					{
						if (plot.Value != null)
						{
							// Sorts by starting date, then start time (a missing time sorts as the
							// type's default value), then ActionOrder, so operations on the same
							// day keep their planned order.
							plotview.EntityActions = new ActionCollection(plot.Value.OrderBy((item) => item.ActionDescription.StartingDate)
															.ThenBy(item => item.ActionDescription.StartTime.GetValueOrDefault())
															.ThenBy(item => item.ActionDescription.ActionOrder));
						}
						else
						{
							plotview.EntityActions = plot.Value;
						}

						// Cas d'une parcelle on dit à la class de calcul des couts de calculer si necessaire
						if (module is Lanlavik.PV.Core.Parcels.Plot.InputPlotModule)
						{
							// Costs are computed only for the plot input module. newBusinessResult
							// is replaced for every such plot, so the merge after the loop carries
							// the result of the last plot whose costs were computed.
							newBusinessResult = ComputeActionCosts(plotview as PlotView, AmountKind);
						}
						// Ajustement des libelles de quantitiés
						raiseActionsProperty(plotview);
						plotview.Actions.MoveCurrentToFirst();
					}
				}

				businessResult.Merge(newBusinessResult);

				// Ajout du chargement des look en fonction des id de la collection "plots"
				BusinessResult innerBusinessResult = new BusinessResult();
				// Equipment, third and harvest sets are passed as null, so only operation, plot
				// and supply lookups are requested, plus the action status lookup that is always
				// loaded.
				InitializeActionLookups<TEntity, TEntityView, TModule>(operationIds, plotIds, null, null, supplyIds, null, currentHarvestYearId, plotInfoLevels, module, innerBusinessResult);

				businessResult.Merge(innerBusinessResult);
			}
		}

		/// <summary>
		/// Returns an empty result without touching the view when the right for function "143" is
		/// of type none, the view is null, or it has no operations. Otherwise it asks the cost
		/// service for the operations' costs, loads the plot's feet count, sets each operation's
		/// Cost, and writes the formatted total to the plot description.
		/// </summary>
		public BusinessResult<ActionCostColumnValue> ComputeActionCosts(Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView plotView, AmountKind amountKind)
		{
			BusinessResult<ActionCostColumnValue> businessResult = new BusinessResult<ActionCostColumnValue>();

			if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143"))
				return businessResult;

			//Check plot items
			if (plotView == null)
				return businessResult;

			// cas pas d'action
			if (plotView.Actions == null
				|| plotView.Actions.Count == 0)
				return businessResult;



			// On prend le plus possible les données en mémoire
			ActionCollection actionColl = new ActionCollection(plotView.Actions.Where(item => item?.Entity != null).Select(item => item.Entity));

			// Sends the ids of every in-memory operation, plus, as a separate list, those whose
			// status id is 4.
			businessResult = ServiceProviderHelper<IActionCostGraphService>.Instance.LoadSelectionCost(new HashSet<Guid>(actionColl.Select(item => item.Id))
			, actionColl.Where(item => item?.ActionDescription != null && item.ActionDescription.ActionStatusId == 4).ToList(), plotView.SupportId);

			// Récup du nombre de pieds d'une parcelle
			BusinessResult<Dictionary<Guid, int?>> feetFetchResult = ServiceProviderHelper<IActionCostGraphService>.Instance.LoadPlotFeetNumber(new HashSet<Guid>() { plotView.Id });
			// Merging the feet result means that a violation while loading the feet count also
			// stops the cost computation below.
			businessResult.Merge(feetFetchResult);

			// Stored in the shared property because ConvertCost, reached through
			// ComputePlotActionsCost, reads AmountKind rather than a parameter.
			AmountKind = amountKind;

			// Check business result
			if (!businessResult.HasViolations())
			{
				// Check plot items
				IActionSupportInfo info = plotView;
				if (info.Actions == null)
					return businessResult;

				// With the amount kind TotalHarvestedPerHa and differing unit kinds, costs cannot
				// be expressed per harvested quantity. Every operation's Cost and the plot total
				// are cleared instead.
				if (businessResult.Value?.Plots?.FirstOrDefault()?.IsDifferentUnitKindCode == true && AmountKind == AmountKind.TotalHarvestedPerHa)
				{
					foreach (var item in info.Actions)
					{
						item.Cost = null;
					}

					// On dit à la ligne que le cout est inconnu ! donc le total de la ligne recevra "Non spécifié"
					if (plotView.PlotDescription != null)
						plotView.PlotDescription.ActionsCost = null;

					return businessResult;
				}

				decimal total = 0;

				// The dictionary indexer throws KeyNotFoundException if the service returned no
				// entry for this plot; a null value is passed on as an unknown feet count.
				int? feet = feetFetchResult.Value[plotView.Id];

				// Stays 1 when no realized yield unit is known, so the harvest quantity is used
				// unconverted.
				decimal realizedYieldConversion = decimal.One;

				// Only if there are actions
				if (info.Actions.Any())
				{
					// Load realized yield per hectare converter
					if (businessResult.Value?.Plots != null)
					{
						var plot = businessResult.Value.Plots.FirstOrDefault();
						//On vérifie que le Plot existe, car non null dans le cas GetPhytoGrid
						if (plot != null && !plot.RealizedYieldUnitId.IsNullOrEmpty())
						{
							// UnitDataProviderApplicationDescription
							realizedYieldConversion = info.Actions.First().LookupUnitDataProviderApplicationDescription.GetEntity(businessResult.Value.Plots.First().RealizedYieldUnitId.Value).Conversion;
						}
					}
				}

				// The total sums each operation's cost converted over the whole parcel surface,
				// not the per-operation value stored in Cost.
				foreach (var item in info.Actions)
				{
					total += ComputePlotActionsCost(item, plotView, businessResult.Value, feet, realizedYieldConversion);
				}

				// Set plot total cost
				ComputeTotalPlotActionsCost(total, plotView);
			}

			return businessResult;
		}

		/// <summary>
		/// Looks up the operation's raw cost (the indexer throws if the service returned none) and
		/// clears Cost. When the operation has no worked surface on this plot, Cost stays null and
		/// 0 is returned. Otherwise Cost gets the cost converted over the worked surface (left null
		/// if that is 0), and the cost converted over the parcel surface is returned for the plot
		/// total.
		/// </summary>
		private decimal ComputePlotActionsCost(ActionView e, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView plotView, ActionCostColumnValue accv, int? feet, decimal yieldConversion)
		{
			decimal beforeConvertcost = 0;

			decimal cost = accv.ColumnCosts[e.Id];

			e.Cost = null;

			// FirstOrDefault on decimals yields 0 when the operation has no ActionPlot for this
			// plot, which is the case skipped below.
			decimal worksurface = e.ActionPlots.Where(i => i.PlotId == plotView.Id)
				.Select(i => i.WorkedSurface.Value)
				.FirstOrDefault();

			decimal parcelSurface = plotView.PlotSurfaces.Surface.Value;

			decimal qte = 0;
			var plotRendementReel = accv.Plots.FirstOrDefault(item => item.SupportId == plotView.SupportId);
			if (plotRendementReel != null)
			{
				if (plotRendementReel.HarvestQuantity != null)
				{
					// Harvest quantity expressed in the yield unit, e.g. 5000 with a conversion of
					// 100 gives qte = 50.
					qte = plotRendementReel.HarvestQuantity.Value / yieldConversion;
				}
			}

			if (worksurface != 0)
			{
				beforeConvertcost = ConvertCost(cost, qte, feet, parcelSurface);
				cost = ConvertCost(cost, qte, feet, worksurface);

				if (cost != 0)
				{
					e.Cost = cost;
				}
			}

			return beforeConvertcost;
		}

		/// <summary>
		/// A zero total leaves ActionsCost null; otherwise it is written with two decimals in
		/// invariant culture, e.g. 1234.5 becomes "1234.50".
		/// </summary>
		private static void ComputeTotalPlotActionsCost(decimal totalCost, PlotView plotView)
		{
			plotView.PlotDescription.ActionsCost = null;
			if (totalCost != 0)
			{
				plotView.PlotDescription.ActionsCost = System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", totalCost);
			}
		}

		/// <summary>
		/// On first read, or after None is assigned, the kind comes from the user's action
		/// settings. TotalPerHa is then replaced by MaterialTotalCostPerHa when the user has only
		/// consultation rights on function "196".
		/// </summary>
		public AmountKind AmountKind
		{
			get
			{
				if (this._amountKind == AmountKind.None)
				{
					this._amountKind = (AmountKind)SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.AmountKindId;

					if (_amountKind == AmountKind.TotalPerHa && FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "196"))
					{
						_amountKind = AmountKind.MaterialTotalCostPerHa;
					}
				}
				return this._amountKind;
			}
			set
			{
				if (this._amountKind != value)
				{
					this._amountKind = value;
				}
			}
		}

		/// <summary>
		/// Reading AmountKind here may trigger the lazy settings load if no kind has been set yet.
		/// </summary>
		private decimal ConvertCost(decimal cost, decimal qte, int? feet, decimal area)
		{
			return ActionCostHelper.ConvertCost(this.AmountKind, cost, qte, feet, area);
		}

		/// <summary>
		/// A null operation collection adds nothing. Operation and supply ids equal to Guid.Empty
		/// are skipped, as are null supplies; plot ids are added without that check.
		/// </summary>
		private static void AddItemsToCollections(HashSet<Guid> operationIds, HashSet<Guid> plotIds, HashSet<Guid> supplyIds, KeyValuePair<Guid, ActionCollection> plot)
		{
			if (plot.Value == null)
				return;

			foreach (Lanlavik.PV.Common.Action.Action item in plot.Value)
			{
				if (item.ActionDescription != null && item.ActionDescription.OperationId != Guid.Empty && !operationIds.Contains(item.ActionDescription.OperationId))
				{
					operationIds.Add(item.ActionDescription.OperationId);
				}

				// Add plot id's in case of global view
				if (!item.ActionPlots.IsNullOrEmpty())
				{
					foreach (ActionPlot actionPlot in item.ActionPlots)
					{
						plotIds.Add(actionPlot.PlotId);
					}
				}

				// Add supply id's
				if (!item.ActionSupplies.IsNullOrEmpty())
				{
					foreach (var actionSupply in item.ActionSupplies)
					{
						if (actionSupply != null && actionSupply.ProdFactId != Guid.Empty && !supplyIds.Contains(actionSupply.ProdFactId))
						{
							supplyIds.Add(actionSupply.ProdFactId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Queues one lookup filter for each non-null, non-empty id set, always adds the action
		/// status lookup, then loads all of them through one LoadingListManager bound to the
		/// module.
		/// </summary>
		public static void InitializeActionLookups<TEntity, TEntityView, TModule>(
			HashSet<Guid> operationIds,
			HashSet<Guid> plotIds,
			HashSet<Guid> equipmentIds,
			HashSet<Guid> thirdIds,
			HashSet<Guid> supplyIds, // Peut être materiel, fonction, third
			HashSet<Guid> harvestIds,
			Guid currentHarvestYearId,
			PlotInfoLevels plotInfoLevels,
			TModule module, Lanlavik.Data.BusinessResult businessResult) where TEntity : class where TEntityView : Lanlavik.Windows.Data.EntityViewBase<TEntity>, IActionSupportInfo where TModule : Lanlavik.PV.Core.UIEntityForm.PVModule<TEntity, TEntityView>
		{
			// Create loading list manager
			LoadingListManager loadingListManager = new LoadingListManager(module);

			// The caller never sees this new instance; the out value of LoadEntities is merged
			// into the result.
			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			// Load operations
			if (operationIds != null && operationIds.Any())
			{
				LookupOperationFilter operationFilter = new LookupOperationFilter()
				{
					IdsToLoad = operationIds,
					DataKinds = Lanlavik.PV.Common.DataKinds.Customized,
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full
				};
				loadingListManager.GetEntities<LookupOperationFilter>(operationFilter);
			}

			// Load plots
			if (plotIds != null && plotIds.Any())
			{
				LookupPlotFilter plotFilter = new LookupPlotFilter()
				{
					IdsToLoad = plotIds,
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full,
					HarvestYearIds = new List<Guid>() { currentHarvestYearId }
				};

				// Only a non-None PlotInfoLevels is applied, so None keeps whatever level the
				// filter uses by default.
				if (plotInfoLevels != Lanlavik.PV.Common.Parcels.Plot.PlotInfoLevels.None)
				{
					plotFilter.PlotInfoLevels = plotInfoLevels;
				}
				loadingListManager.GetEntities<LookupPlotFilter>(plotFilter);
			}

			// Load lookup equipments if necessary
			if (equipmentIds != null && equipmentIds.Any())
			{
				LookupEquipmentFilter equipmentFilter = new LookupEquipmentFilter()
				{
					IdsToLoad = equipmentIds,
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full
				};
				loadingListManager.GetEntities<LookupEquipmentFilter>(equipmentFilter);
			}

			// Load third
			if (thirdIds != null && thirdIds.Any())
			{
				LookupThirdFilter thirdFilter = new LookupThirdFilter()
				{
					IdsToLoad = thirdIds,
					ThirdCategories = Lanlavik.PV.Common.Third.ThirdCategories.Third,
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full
				};
				loadingListManager.GetEntities<LookupThirdFilter>(thirdFilter);
			}

			// Load supply
			if (supplyIds != null && supplyIds.Any())
			{
				LookupSupplyFilter supplyFilter = new LookupSupplyFilter()
				{
					IdsToLoad = supplyIds,
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full,
					DataKinds = Lanlavik.PV.Common.DataKinds.Customized,
					SupplyCategories = Lanlavik.PV.Common.Supply.SupplyCategories.UnstoredSupplyOrStoredFunctionsAndThirds,
					CurrentHarvestYearId = currentHarvestYearId
				};
				loadingListManager.GetEntities<LookupSupplyFilter>(supplyFilter);
			}

			// Load harvest
			if (harvestIds != null && harvestIds.Any())
			{
				LookupHarvestFilter harvestFilter = new LookupHarvestFilter()
				{
					IdsToLoad = harvestIds,
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full
				};
				loadingListManager.GetEntities<LookupHarvestFilter>(harvestFilter);
			}

			// Load other objects
			loadingListManager.GetEntities<LookupActionStatusFilter>(new LookupActionStatusFilter() { LoadingLevel = Lanlavik.PV.Common.LoadingLevel.NoDifferedDependency });

			// Load the lookup information
			Lanlavik.Data.BusinessResult loadResult;
			// Runs after every filter has been registered through GetEntities; its out result is
			// merged into businessResult.
			loadingListManager.LoadEntities(module, out loadResult);
			businessResult.Merge(loadResult);
		}
	}
}
