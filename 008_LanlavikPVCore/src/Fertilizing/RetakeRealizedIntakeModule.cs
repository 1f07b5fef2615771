/*
 * Lets a user choose which not-yet-taken fertilizer or soil actions on given plots to retake.
 * LoadData loads the plots with those actions through the input plot service, sorts plots and
 * actions, loads their crops and supplies in one batch, strips supplies outside the filter
 * categories, and fills CurrentEntities. When the item list is created every action is
 * preselected; just before Ok runs, the selection is turned into SelectedActionsAndSupportsIds, a
 * map from action Id to plot support Ids. PlotSurfaceUnitSymbol lazily looks up the main plot
 * surface unit for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.List.Operation;

namespace Lanlavik.PV.Core.Fertilizing
{
	// Inside the namespace, so that Plot names the entity and not the namespace Lanlavik.PV.Core.Plot.
	using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

	/// <summary>
	/// Object that contains logic to retake a realized intake.
	/// </summary>
	public class RetakeRealizedIntakeModule : RetakeIntakeModule<Plot, PlotView>
	{
		/// <summary>
		/// Cache for PlotSurfaceUnitSymbol.
		/// </summary>
		private string _plotSurfaceUnitSymbol;

		public RetakeRealizedIntakeModule()
		{
			// The handler runs before each manager command executes, so it can read the selection
			// while the list is still intact.
			Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
		}

		private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
		{
			if (e.Command.Equals(UICommands.Ok))
			{
				// Only Ok rebuilds the map; other commands leave SelectedActionsAndSupportsIds as
				// it was.
				SelectedActionsAndSupportsIds = GetSelectedActionsAndSupportsIds();
			}
		}

		protected override void CurrentItemsProperty_Created(object sender, ListPropertyEventArgs<PlotView> e)
		{
			base.CurrentItemsProperty_Created(sender, e);
			foreach (PlotView plotView in CurrentItems)
			{
				foreach (ActionView actionView in plotView.Actions)
				{
					// Every action starts selected, so pressing Ok without changes returns all
					// loaded actions.
					actionView.IsSelected = true;
				}
			}
		}

		public Dictionary<Guid, HashSet<Guid>> SelectedActionsAndSupportsIds { get; set; }

		private Dictionary<Guid, HashSet<Guid>> GetSelectedActionsAndSupportsIds()
		{
			Dictionary<Guid, HashSet<Guid>> result = new Dictionary<Guid, HashSet<Guid>>();
			foreach (PlotView plotView in CurrentItems)
			{
				foreach (ActionView actionView in plotView.Actions)
				{
					if (actionView.IsSelected)
					{
						HashSet<Guid> plotIds;
						// Groups by action: action A selected on plots with support ids S1 and S2
						// gives {A: {S1, S2}}; the set ignores a repeated support id.
						if (!result.TryGetValue(actionView.Id, out plotIds))
						{
							plotIds = new HashSet<Guid>();
							result.Add(key: actionView.Id, value: plotIds);
						}
						plotIds.Add(plotView.SupportId);
					}
				}
			}

			return result;
		}

		public string PlotSurfaceUnitSymbol
		{
			get
			{
				// An empty symbol passes this check again, so when no unit is configured the
				// lookup repeats on each read.
				if (_plotSurfaceUnitSymbol.IsNullOrEmpty())
				{
					// The main plot kind id is the string value of MainPlot converted to int with
					// the invariant culture; a non-numeric value throws FormatException.
					PlotKindSurfaceUnit surfaceUnit = UnitSettings.PlotKindSurfaceUnitCollection.Find(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.MainPlot), CultureInfo.InvariantCulture));
					if (surfaceUnit == null || surfaceUnit.UnitId.IsNullOrEmpty())
					{
						_plotSurfaceUnitSymbol = string.Empty;
					}
					else
					{
						LookupUnit unit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnit.UnitId);
						_plotSurfaceUnitSymbol = unit.Symbol;
					}
				}

				return _plotSurfaceUnitSymbol;
			}
		}

		/// <summary>
		/// The localized surface caption with the unit symbol, empty if none was found, as format
		/// argument.
		/// </summary>
		public string SurfaceWithUnit => ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.SurfaceWithUnitDomain", PlotSurfaceUnitSymbol);

        public override RightType ActionSurfaceRightType => RightType.Read;

        /// <summary>
        /// Method that loads plots, crops and supplies
        /// </summary>
		public BusinessResult LoadData(HashSet<Guid> plotIds, DefaultFilterSettings defaultFilter)
		{
			BusinessResult result = new BusinessResult();

			//Retrieving the plots by Ids
			ActionFilter actionFilter = new ActionFilter
			{
				PlotIds = plotIds.ToList(),
				DefaultFilterSettings = defaultFilter,
				ActionFilterSettings = new ActionFilterSettings
				{
					ActionStatuses = ActionStatuses.NotYetTaken
				},
				SupplyCategories = SupplyCategories.Fertilizer | SupplyCategories.Soil,
				OperationKinds = OperationKinds.Action | OperationKinds.Intake,
				LoadOnlyVisibleActions = true
			};

			PlotFilter plotFilter = new PlotFilter
			{
				Ids = plotIds,
				LoadingLevel = Common.LoadingLevel.TwoWayLight,
				DefaultFilterSettings = defaultFilter,
				ActionFilter = actionFilter
			};

			PlotInfoLevels plotInfoLevels = PlotInfoLevels.PlotSurface
				| PlotInfoLevels.PlotDescription
				| PlotInfoLevels.PlotCrop
				| PlotInfoLevels.PlotHistory;

			// Plots come with surface, description, crop and history, and only with their
			// not-yet-taken, visible fertilizer or soil actions.
			BusinessResult<PlotCollection> plotsResult = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(plotFilter, plotInfoLevels, out int totalCount);
			result.Merge(plotsResult);
			// Stops on a failed check or a null plot list; messages already merged into result are
			// returned.
			if (!CheckBusinessResult(result) || plotsResult.Value == null)
			{
				return result;
			}
			// Plots are sorted by name, then plots without any action are dropped.
			PlotCollection plotCollection = new PlotCollection(plotsResult.Value.OrderBy(item => item.PlotDescription.Name));
            plotCollection = new PlotCollection(plotCollection.Where(item => item.Actions.IsNotNullOrEmpty()));

            foreach (Plot plot in plotCollection)
			{
				if (plot.Actions.IsNotNullOrEmpty())
				{
					// Each plot's actions are replaced by a collection sorted by starting date.
					plot.Actions = new ActionCollection(plot.Actions.OrderBy(item => item.ActionDescription.StartingDate));
				}
			}

			LoadingListManager<Plot> loadingListManager = new LoadingListManager<Plot>();

            //Retrieving the crops
			HashSet<Guid> cropIds = new HashSet<Guid>(plotCollection.Where(item => item.PlotCrop.CropId.HasValue).Select(item => item.PlotCrop.CropId.Value));
            // Crop ids cover both current and previous crops; the set removes duplicates.
            cropIds.UnionWith(plotCollection.Where(item => item.PlotHistory.PreviousCropId.HasValue).Select(item => item.PlotHistory.PreviousCropId.Value));
			// No crop request is queued when no plot has a crop id.
			if (cropIds.Any())
			{
				loadingListManager.GetEntities(new LookupCropFilter { IdsToLoad = cropIds, DataKinds = DataKinds.Public, LoadingLevel = Common.LoadingLevel.TwoWayLight,
					CropInfoLevels = LookupCropInfoLevels.Description });
			}

			// Retrieving the supplies
			HashSet<Guid> supplyIds = new HashSet<Guid>(plotCollection.SelectMany(x => x.Actions).SelectMany(y => y.ActionSupplies).Select(w => w.ProdFactId).Distinct());
			if (supplyIds.Count > 0)
			{
				loadingListManager.GetEntities(new LookupSupplyFilter { IdsToLoad = supplyIds, DataKinds = DataKinds.Public, LoadingLevel = Common.LoadingLevel.TwoWayLight, SupplyCategories = SupplyCategories.Fertilizer | SupplyCategories.Soil });
			}

			// Crop and supply requests are queued above and run together in this single call; its
			// result is merged into the one of the plot load.
			loadingListManager.LoadEntities(this, out BusinessResult loadResult);
			result.Merge(loadResult);
			// Only the batch result is checked here, but returning result keeps the plot load
			// messages as well.
			if (!CheckBusinessResult(loadResult))
			{
				return result;
			}

			LookupSupplyDataProvider lookupSupplyDataProvider = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);

			//Find the many-many  relationship for Actions and supplies in all the plots retrieved
			foreach (Common.Action.Action uniqueAction in plotCollection.SelectMany(p => p.Actions).Distinct())
			{
				List<Guid> notFoundId;
				//Find all the ActionSupplies that are in the RAM
				List<LookupSupply> foundSupplies = lookupSupplyDataProvider.GetEntitiesInCache(uniqueAction.ActionSupplies.Select(asu => asu.ProdFactId), out notFoundId);
				//Remove all the actionsupplies that are not in the RAM -> this mean that the actionsupply doesn't respect the categories of the filter.
				ActionHelper.RemoveActionSupplies(uniqueAction, new HashSet<Guid>(foundSupplies.Select(s => s.Id)));
			}

			// The sorted, filtered plots with their trimmed supplies become the module's entities.
			CurrentEntities.LoadFrom(plotCollection);

			return result;
		}

	}
}
