/*
 * Loads excluded areas from a service into UI entities, then preloads plot and farm lookups for
 * the loaded items. The constructor attaches Manager_LoadExecuted to the manager's load event;
 * that handler builds the filter, calls the service and, on success, replaces the current entities
 * with converted ones. LoadData loads the business filter once, runs the manager's default load,
 * then fills the caches, plots before farms. The surface unit used for legends is resolved on
 * first use and kept.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.Spreading.SpeCalculated;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class InputExcludedAreaModule : PVModule<ExcludedAreaUi, ExcludedAreaUiView>
	{
		internal static readonly ObjectDescription<InputExcludedAreaModule> Description = new ObjectDescription<InputExcludedAreaModule>(ObjectScope.Application);

		/// <summary>
		/// Lets LoadData call BusinessFilterModule.LoadFilter only on its first call; later calls
		/// reuse the loaded filter.
		/// </summary>
		private bool _isFilterLoaded;

		/// <summary>
		/// Backing cache for SurfaceLookupUnit; stays null until UnitSettings is available.
		/// </summary>
		private LookupUnit _surfaceLookupUnit;

		/// <summary>
		/// BusinessFilterModule must be an ExcludedAreaBusinessFilterModule; the getter and setter
		/// both forward to its CurrentEntity.
		/// </summary>
		public ExcludedAreaFilter Filter
		{
			get
			{
				return (BusinessFilterModule as ExcludedAreaBusinessFilterModule).CurrentEntity;
			}
			set
			{
				(BusinessFilterModule as ExcludedAreaBusinessFilterModule).CurrentEntity = value;
			}
		}

		public override FilterBase GetBusinessFilter()
		{
			return Filter;
		}

		public InputExcludedAreaModule()
			: base(UIModuleBaseOptions.ValidationScopeStable)
		{
			base.Manager.LoadExecuted += Manager_LoadExecuted;
		}

		public void LoadData()
		{
			if (!_isFilterLoaded)
			{
				BusinessFilterModule.LoadFilter();
				_isFilterLoaded = true;
			}
			base.Manager.LoadExecutedDefault(this);
			LoadCaches();
		}

		/// <summary>
		/// Plots must load first, because LoadFarmCache finds each item's farm id through the plot
		/// provider.
		/// </summary>
		private void LoadCaches()
		{
			LoadPlotCache();
			LoadFarmCache();
		}

		private void LoadPlotCache()
		{
			// Distinct plot ids of the current items, e.g. three items on two plots give two ids,
			// fetched at minimal loading level.
			LookupPlotFilter filter = new LookupPlotFilter
			{
				IdsToLoad = new HashSet<Guid>((from item in base.CurrentItems
				select item.PlotId).Distinct()),
				LoadingLevel = LoadingLevel.Minimal
			};
			LookupPlotDataProvider pdp = InstanceFor<LookupPlotDataProvider>((IObjectDescription<LookupPlotDataProvider>)LookupPlotDataProvider.Description);
			// The returned entities and business result are not used here.
			pdp.GetEntities(filter, out BusinessResult _);
		}

		private void LoadFarmCache()
		{
			// With no current items no farm load is made.
			if (((ListViewBase<ExcludedAreaUiView>)base.CurrentItems).Count != 0)
			{
				LoadingListManager<ExcludedArea> lcmPlot = new LoadingListManager<ExcludedArea>();
				LookupPlotDataProvider lookupPlotProvider = InstanceFor<LookupPlotDataProvider>((IObjectDescription<LookupPlotDataProvider>)LookupPlotDataProvider.Description);
				LoadingListManager<ExcludedArea> loadingListManager = lcmPlot;
				// Farm ids come from each item's plot; the HashSet collapses repeats, so two plots
				// of one farm yield one id.
				LookupFarmFilter filterFarm = new LookupFarmFilter
				{
					LoadingLevel = LoadingLevel.Minimal,
					IdsToLoad = new HashSet<Guid>(from item in base.CurrentItems
					select lookupPlotProvider.GetEntity(item.PlotId).FarmId)
				};
				loadingListManager.GetEntities(filterFarm);
				// The filter registered just above is run by LoadEntities, and its result goes
				// through CheckBusinessResult.
				lcmPlot.LoadEntities(this, out BusinessResult loadResult);
				CheckBusinessResult(loadResult);
			}
		}

		private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
		{
			// The service filter is derived from DefaultFilter by the business filter module.
			ExcludedAreaFilter filter = (BusinessFilterModule as ExcludedAreaBusinessFilterModule).MakeFilter(DefaultFilter);
			BusinessResult<List<ExcludedArea>> result = ServiceProviderHelper<IInputExcludedAreaService>.Instance.Load(filter);
			if (CheckBusinessResult(result))
			{
				base.CurrentEntities.LoadFrom((from item in result.Value
				select MakeExcludedAreaUi(item)).ToList());
			}
		}

		/// <summary>
		/// Causes from src.Causes come first, ordered by object kind; bad abilities, ordered by
		/// SpreadingAbilityComparer, are appended after them.
		/// </summary>
		private ExcludedAreaUi MakeExcludedAreaUi(ExcludedArea src)
		{
			ObjectBusinessKindDataProvider obkProvider = InstanceFor<ObjectBusinessKindDataProvider>((IObjectDescription<ObjectBusinessKindDataProvider>)Lanlavik.PV.Core.Map.Spreading.ObjectBusinessKindDataProvider.Description);
			ExcludedAreaUi ret = new ExcludedAreaUi
			{
				Id = src.Id,
				MapObjectId = src.MapObjectId,
				SPEKindId = src.SPEKindId,
				PlotId = src.PlotId,
				ObjectBusinessKindId = src.ObjectBusinessKindId,
				Causes = new List<SpeCalculatedCause>()
			};
			ret.Causes.AddRange((from item in src.Causes
			select SpeCalculatedHelper.MakeCause(item, obkProvider.Content)).OrderBy(x => x.ObjectKindId, new ObjectKindIdComparer(obkProvider)));
			ret.Causes.AddRange(from x in src.BadAbilities.OrderBy(x => x, new SpreadingAbilityComparer())
			select SpeCalculatedHelper.MakeCause(x));
			return ret;
		}

		/// <summary>
		/// Needs at least one selected item; First throws InvalidOperationException otherwise.
		/// </summary>
		public override string TitleModificationId => base.CurrentItems.SelectedItems.First().LabelObjectKind;

		public override LookupUnit SurfaceLookupUnit
		{
			get
			{
				if (_surfaceLookupUnit == null && UnitSettings != null)
				{
					// The gross-surface plot kind's string value is parsed as an integer id, and
					// the first matching unit setting gives the unit; First throws if none
					// matches.
					int selectId = Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.GrossSurfaceParcel), CultureInfo.InvariantCulture);
					Guid idUnit = (from item in UnitSettings.PlotKindSurfaceUnitCollection
					where item.PlotKindId == selectId
					select item).First().UnitId;
					_surfaceLookupUnit = InstanceFor<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>((IObjectDescription<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>)Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(idUnit);
				}
				return _surfaceLookupUnit;
			}
		}

		/// <summary>
		/// Deleting map objects is never allowed from this module.
		/// </summary>
		public override bool CanDeleteMapObject => false;
	}
}
