/*
 * Drives a read-only map module for ZDH objects. It loads the items through the input ZDH service
 * with the default filter, preloads their farm and density lookups, and builds a map legend by
 * farm, by density or by object kind, depending on the active theme. The unit, farm and density
 * lookup providers are created lazily and cached in fields, so later reads in the same module
 * reuse them. The constructor hooks the initialize events of the farm and density lookup modules
 * to set how those lookups load. LoadData also sets SurfaceFormat, which every legend item built
 * here carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.ZDH;
using Lanlavik.PV.Core.Map.ZDH.InputZDH;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.UIEntityForm;


namespace Lanlavik.PV.Core.Map.ZDH
{
  public class InputZDHModule : PVModule<PV.Common.Map.ZDH.ZDH, InputZDH.ZDHView>
  {
    #region Unit
    /// <summary>
    /// Stays null until UnitDataProvider is first read; from then on every read returns the same
    /// instance.
    /// </summary>
    private LookupUnitDataProvider _unitDataProvider;
    public LookupUnitDataProvider UnitDataProvider
    {
      get
      {
        if(_unitDataProvider == null) 
        {
          _unitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
        }

      return _unitDataProvider;

      }
    }
    #endregion

    #region Farm
    private LookupFarmDataProvider _farmDataProvider;
    public LookupFarmDataProvider FarmDataProvider
    {
      get
      {
        if(_farmDataProvider == null) 
        {
          // Resolved through Description, whereas the unit provider uses ApplicationDescription.
          _farmDataProvider = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
        }

      return _farmDataProvider;

      }
    }
    #endregion

    #region Density
    private LookupZDHDensityDataProvider _densityDataProvider;
    public LookupZDHDensityDataProvider DensityDataProvider
    {
      get
      {
        if(_densityDataProvider == null) 
        {
          _densityDataProvider = InstanceFor<LookupZDHDensityDataProvider>(LookupZDHDensityDataProvider.Description);
        }

      return _densityDataProvider;

      }

    } 
    #endregion
   
    public override string TitleAddId
    {
      get { return "Core.Map.ZDH.InputZDHForm.NewZDHTitle"; }
    }
    public override string TitleModificationId
    {
      get { return "Core.Map.ZDH.InputZDHForm.FormTitle"; }
    }   
    /// <summary>
    /// Cached surface unit for the parcel plot kind; it stays null while UnitSettings is null.
    /// </summary>
    private LookupUnit _surfaceLookupUnit;
    public override LookupUnit SurfaceLookupUnit
    {
      get
      {
        // The lookup runs only once UnitSettings is available, so a read before then returns null
        // and the next read tries again.
        if(_surfaceLookupUnit == null && UnitSettings != null) 
        {
          // The PARCEL enum's string value is converted to an int with the invariant culture and
          // matched against PlotKindId; First throws if no configured entry has that plot kind.
          Guid unitId = UnitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.PARCEL), System.Globalization.CultureInfo.InvariantCulture)).Select(plotKindUnit => plotKindUnit.UnitId).First();
          _surfaceLookupUnit = UnitDataProvider.GetEntity(unitId);
        }

        return _surfaceLookupUnit;
      }
    }

    public string SurfaceUnitSymbol
    {
      get
      {
        // Reads Symbol without a null check, so it needs SurfaceLookupUnit to be resolved, which
        // requires UnitSettings to be set.
        return SurfaceLookupUnit.Symbol;
      }
    }
 

    public override FilterBase GetBusinessFilter()
    {
      // Wraps DefaultFilter in the same way LoadData builds its service filter.
      FilterBase filter = new FilterBase();
      filter.DefaultFilterSettings = DefaultFilter;
      return filter;
    }

    public InputZDHModule()
      : base(UIModuleBaseOptions.ReadOnly)
    {
      ((UIModuleManager)Manager).SaveExecuted += Manager_SaveExecuted;

      // Both handlers are named InputZDHModule_Initialize; overload resolution picks the farm or
      // density variant from the filter type of the event's argument.
      LookupFarmModule.LookupEvents[ZDHView.FarmIdProperty].Initialize += InputZDHModule_Initialize;
      LookupZDHDensityModule.LookupEvents[ZDHView.ZDHDensityIdProperty].Initialize += InputZDHModule_Initialize;
    }   

    #region Lookup events
    /// <summary>
    /// Configures farm lookup loading. When filter params are present, it loads at LOOKUP level,
    /// filtered by the criteria text; otherwise it loads at LIGHT level. In both cases the ids are
    /// restricted to the default filter's farms.
    /// </summary>
    private void InputZDHModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
    {
      if(e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.LOOKUP;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else
      {
        e.Params.LoadingLevel = LoadingLevel.LIGHT;
      }
      if(DefaultFilter.FarmIds.Any())
      {
        // Copying into a HashSet collapses duplicates: FarmIds {A, B, A} gives IdsToLoad {A, B}.
        e.Params.IdsToLoad = new HashSet<System.Guid>(DefaultFilter.FarmIds);
      }
      else
      {
        // An empty set is assigned rather than leaving IdsToLoad unset.
        e.Params.IdsToLoad = new HashSet<System.Guid>();
      }
    }

    /// <summary>
    /// Density lookups get no id restriction; without filter params they load at DISPLAY level.
    /// </summary>
    private void InputZDHModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupZDHDensityFilter> e)
    {
      if(e.FilterParams != null)
      {
        e.Params.LoadingLevel = LoadingLevel.LOOKUP;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else
      {
        e.Params.LoadingLevel = LoadingLevel.DISPLAY;
      }
    }
    #endregion
    public override void ComputeLegend()
    {
      // Without a map engine no legend is built; a theme other than the three handled below also
      // leaves the legend unchanged.
      if(MapEngine == null)
      {
        return;
      }

      IEnumerable<ZDHView> zdhs = CurrentItems;

      switch(CurrentTheme.Theme)
      {
        case PV.Common.Map.Theme.CULTURAL_ZONE_FARM:
          ComputeFarmLegend(zdhs);
          break;
        case PV.Common.Map.Theme.CULTURAL_ZONE_DENSITY:
          ComputeDensityLegend(zdhs);
          break;
        case PV.Common.Map.Theme.OBJECTS_REPRESENTATION:
          UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface);
          break;
      }

    }
    /// <summary>
    /// Turns legend-maker items into LegendItems with the given aspect right. ThemeValueRightType
    /// is Reading only for the first item with a given aspect id; later items sharing that aspect
    /// get None. For example, aspect ids 5, 5, 7 give Reading, None, Reading.
    /// </summary>
    private List<LegendItem> GetLegendItems(RightType aspectRightType, List<KeyValuePair<LegendMaker<ZDHView>.Item, Lanlavik.IC.Core.Geometries.GeometryType>> items)
    {
      List<LegendItem> legendItems = new List<LegendItem>();
      foreach(KeyValuePair<LegendMaker<ZDHView>.Item, Lanlavik.IC.Core.Geometries.GeometryType> item in items)
      {
        Aspect aspect = AspectDataProvider.AspectFromId(item.Key.AspectId, false);
        LegendItem legendItem = new LegendItem
        {
          MapLegendItem = new MapLegendItem
          {
            AspectId = item.Key.AspectId,
            Percentage = item.Key.Percentage,
            Surface = item.Key.Surface,
            ThemeValue = item.Key.Label
          },
          Aspect = new PV.Common.Map.Representation.Aspect
          {
            Id = aspect.Id,
            AspectSurface = aspect.AspectSurface
          },
          AspectRightType = aspectRightType,
          SurfaceFormat = SurfaceFormat,
          ThemeValueRightType = (legendItems.Any(it => it.MapLegendItem.AspectId == aspect.Id) ? RightType.None : RightType.Reading)
        };
        legendItems.Add(legendItem);
      }

      return legendItems;
    }
    private void ComputeDensityLegend(IEnumerable<ZDHView> zdhs)
    {
      // Loads every density at DISPLAY level, keyed by Id; ToDictionary throws if two densities
      // share an id.
      var repoLoad = DensityDataProvider.GetEntities(new LookupZDHDensityFilter() {LoadingLevel = LoadingLevel.DISPLAY});
      Dictionary<int, LookupZDHDensity> densities = repoLoad.Value.ToDictionary(item => item.Id);
      // The inputs are sorted by density id before they are handed to the legend maker.
      zdhs = zdhs.OrderBy(item => item.ZDHDensityId);

      ZDHDensityZDHLegendMaker zdhLegendMaker = new ZDHDensityZDHLegendMaker()
      {
        DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
        ZDHDensities = densities,
        Inputs = zdhs
      };

      List<KeyValuePair<LegendMaker<ZDHView>.Item, Lanlavik.IC.Core.Geometries.GeometryType>> items = zdhLegendMaker.GetItemLegendsWithGeometryType();
      string originalEntityDisplayName = ApplicationResources.Instance.GetString("Core.Map.ZDH.InputZDHForm.Density");
      var rightType = RightType.Reading;
      // The aspect right becomes Writing only when function "20" carries the Writing right and the
      // creation check also passes; otherwise it stays Reading.
      if(FunctionManager.Instance.GetFunction("20").RightType == RightType.Writing && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
      {
        rightType = RightType.Writing;
      }
      // Aspects for every legend entry are loaded first, because GetLegendItems then reads each
      // aspect through AspectDataProvider.AspectFromId.
      LoadAspects(items.Select(item => item.Key.AspectId));
      UpdateLegend(GetLegendItems(rightType, items), originalEntityDisplayName, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
    }
    private void ComputeFarmLegend(IEnumerable<ZDHView> zdhs)
    {
      // Fetches only the farms referenced by the current items, and checks the result before its
      // Value is turned into a dictionary.
      var zdhFarms = FarmDataProvider.GetEntities(new LookupFarmFilter(zdhs.Select(item => item.FarmId)));
      CheckBusinessResult(zdhFarms);

      FarmZDHLegendMaker zdhLegendMaker = new FarmZDHLegendMaker()
      {
        DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
        Farms = zdhFarms.Value.ToDictionary(item => item.Id),
        Inputs = zdhs
      };
      List<KeyValuePair<LegendMaker<ZDHView>.Item, Lanlavik.IC.Core.Geometries.GeometryType>> items = zdhLegendMaker.GetItemLegendsWithGeometryType();
      string originalEntityDisplayName = ApplicationResources.Instance.GetString("Core.Map.ZDH.InputZDHForm.Farm");
      var rightType = RightType.Reading;
      if(FunctionManager.Instance.GetFunction("20").RightType == RightType.Writing && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
      {
        rightType = RightType.Writing;
      }
      LoadAspects(items.Select(item => item.Key.AspectId));
      UpdateLegend(GetLegendItems(rightType, items), originalEntityDisplayName, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
    }
    /// <summary>
    /// Loads ZDHs for the default filter, then initializes their lookups only if the load had no
    /// violations. CurrentEntities is replaced only when both steps succeed, so on failure the
    /// previous entities remain.
    /// </summary>
    public void LoadData()
    {
      FilterBase businessFilter = new FilterBase();
      businessFilter.DefaultFilterSettings = DefaultFilter;
      BusinessResult<ZDHCollection> getZDHsResult = ServiceProviderHelper<IInputZDHService>.Instance.Load(businessFilter);

      if(!getZDHsResult.HasViolations())
      {
        getZDHsResult.Merge(InitializeLookups(getZDHsResult.Value));

        if(!getZDHsResult.HasViolations())
        {
          CurrentEntities.LoadFrom(getZDHsResult.Value);
        }
      }

      // SurfaceFormat is set whether or not loading succeeded; without unit settings it becomes an
      // empty string.
      if(UnitSettings != null)
      {
        SurfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.PARCEL);
      }
      else
      {
        SurfaceFormat = "";
      }
      // Violations from the load and from lookup initialization are merged into this one result
      // and reported here, after SurfaceFormat has been set.
      CheckBusinessResult(getZDHsResult);
    }

    /// <summary>
    /// Queues lookup loads and runs them together through LoadingListManager, returning the
    /// combined result. Farms are requested at LIGHT level, and only for the distinct farm ids
    /// present, so an empty collection skips the farm request. Densities are always requested, at
    /// DISPLAY level.
    /// </summary>
    private BusinessResult InitializeLookups(PV.Common.Map.ZDH.ZDHCollection zdhs)
    {
      LoadingListManager<PV.Common.Map.ZDH.ZDH> loadingManager = new LoadingListManager<PV.Common.Map.ZDH.ZDH>();

      HashSet<Guid> farmIds = new HashSet<Guid>(zdhs.Select(item => item.FarmId));

      if(farmIds.Any())
      {
        loadingManager.GetEntities(new LookupFarmFilter { IdsToLoad = farmIds, LoadingLevel = LoadingLevel.LIGHT });
      }

      loadingManager.GetEntities(new LookupZDHDensityFilter { LoadingLevel = LoadingLevel.DISPLAY });

      BusinessResult result;
      loadingManager.LoadEntities(this, out result);

      return result;
    }

    /// <summary>
    /// After base initialization, the new view takes its business kind from the object kind
    /// currently being added.
    /// </summary>
    public override void InitMapNewView(Map.UIMapForm.IMapObjectView view, IC.Core.GeoObject geoObject)
    {
      base.InitMapNewView(view, geoObject);
      (view as InputZDH.ZDHView).ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
    }

    private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
    {
    }

    /// <summary>
    /// Always false, so this module offers no way to add map objects.
    /// </summary>
    public override bool CanAddMapObject
    {
      get
      {
        return false;
      }
    }

    public override bool CanDeleteMapObject
    {
      get
      {
        // Always false, so deleting map objects is not offered either.
        return false;
      }
    }

    /// <summary>
    /// Static description with local application scope.
    /// </summary>
    internal static readonly ObjectDescription<InputZDHModule> Description = new ObjectDescription<InputZDHModule>(ObjectScope.LocalApplication);
  }
}
