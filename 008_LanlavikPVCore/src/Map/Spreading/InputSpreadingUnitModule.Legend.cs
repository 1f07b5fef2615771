/*
 * Keeps surface totals and the map legend for the spreading-unit module, and prepares new map
 * views. InitializeSurfaceTotals sums three indexed SPE surface entries and the non-spreading
 * surface over CurrentItems, passes each sum through SurfaceWithFormat, and stores it in a Total
 * property. ComputeLegend keeps only items visible in the master list that have a map object, then
 * picks a builder by the current theme. Most builders load lookup entities, give them to a legend
 * maker with the default aspect, load the resulting aspects, and pass the items through
 * ToLegendItems to UpdateLegend. InitMapNewView fills the city, business kind and SPE surfaces of
 * a newly drawn unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.SpreadingUnit;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using CityDataProvider = Lanlavik.PV.Core.Location.CityDataProvider;
using LookupCulturalPracticeDataProvider = Lanlavik.PV.Core.Map.Spreading.LookupCulturalPracticeDataProvider;
using ThirdCategories = Lanlavik.PV.Common.Third.ThirdCategories;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, SpreadingUnitView>
    {
        #region SpreadingUnit totalisation

        /// <summary>
        /// Each item must hold at least three SPESpreadingSurfaces entries, because indexes 0, 1
        /// and 2 are read directly. Index 0 feeds the manure totals, 1 the liquid manure totals and
        /// 2 the other totals.
        /// </summary>
        private void InitializeSurfaceTotals()
        {
            // With no current items the method returns early, so every total keeps its previous
            // value.
            if (CurrentItems == null)
            {
                return;
            }

            // Entries with a null SpreadingSurface are filtered out before .Value is read. For
            // example, two items with 1.5 and null at index 0 give 1.5. An empty list gives 0.
            var totalSPEoriginal = CurrentItems.Where(item => item.SPESpreadingSurfaces[0].SpreadingSurface != null)
                                               .Sum(item => item.SPESpreadingSurfaces[0].SpreadingSurface.Value);
            var totalSPE = SurfaceWithFormat(totalSPEoriginal);

            TotalSPEManure = totalSPE;

            // Excluded surfaces are summed without the null filter that is applied to spreading
            // surfaces.
            var totalExcluded = CurrentItems.Sum(item => item.SPESpreadingSurfaces[0].ExcludedSurface);

            var totalExcludedSPE = SurfaceWithFormat(totalExcluded);

            TotalExcludedSPEManure = totalExcludedSPE;

            var totalSPELiquidOriginal = CurrentItems.Where(item => item.SPESpreadingSurfaces[1].SpreadingSurface != null)
                                                     .Sum(item => item.SPESpreadingSurfaces[1].SpreadingSurface.Value);

            var totalSPELiquid = SurfaceWithFormat(totalSPELiquidOriginal);
            TotalSPELiquidManure = totalSPELiquid;

            var totalExcludedSPELiquid = CurrentItems.Sum(item => item.SPESpreadingSurfaces[1].ExcludedSurface);

            var totalExcludedSPELiquidSurface = SurfaceWithFormat(totalExcludedSPELiquid);
            TotalExcludedSPELiquidManure = totalExcludedSPELiquidSurface;

            var totalSPEOtherOriginal = CurrentItems.Where(item => item.SPESpreadingSurfaces[2].SpreadingSurface != null)
                                                    .Sum(item => item.SPESpreadingSurfaces[2].SpreadingSurface.Value);

            var totalSPEOtherSurface = SurfaceWithFormat(totalSPEOtherOriginal);
            TotalSPEOther = totalSPEOtherSurface;

            var totalExcludedSPEOther = CurrentItems.Sum(item => item.SPESpreadingSurfaces[2].ExcludedSurface);
            var totalExcludedSPEOtherSurface = SurfaceWithFormat(totalExcludedSPEOther);
            TotalExcludedSPEOther = totalExcludedSPEOtherSurface;

            // The non-spreading surface is a single value on each item, not one of the indexed
            // entries.
            var totalSNEOriginal = CurrentItems.Sum(item => item.NonSpreadingSurface);

            var totalSNE = SurfaceWithFormat(totalSNEOriginal);
            TotalSNE = totalSNE;
        }

        #endregion SpreadingUnit totalisation

        #region Legend Management

        /// <summary>
        /// Does nothing while no map engine is attached. Otherwise it rebuilds the legend for the
        /// active theme.
        /// </summary>
        public override void ComputeLegend()
        {
            if (MapEngine == null)
            {
                return;
            }

            // Where is lazy, so the visibility and map-object filter runs again each time a theme
            // builder enumerates items.
            var items = CurrentItems.Where(item => item.IsVisibleInMaster && !item.MapObjectId.IsNullOrEmpty());

            switch (CurrentTheme.Theme)
            {
                case Theme.City:
                    ComputeCityLegend(items);

                    break;

                case Theme.Farm:
                    ComputeFarmLegend(items);
                    break;

                case Theme.ThirdGroup:
                    ComputThirdLegend(items);
                    break;

                case Theme.CulturalPractice:
                    ComputeCulturalPracticeLegend(items);
                    break;

                // The ability-score theme uses the filter-based UpdateLegend overload with a fixed
                // Write right, instead of a legend maker.
                case Theme.AbilityScore:

                    UpdateLegend(SpreadingUnitFilter, RightType.Write, ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.AbilityScore"), true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
                    break;
                case Theme.ObjectKind:
                    UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface);
                    break;

                // Any theme not listed above throws, so each new Theme value needs its own case
                // here.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Copies aspect id, percentage, surface and label from each maker item, and takes the
        /// aspect surface from AspectDataProvider. Every caller runs LoadAspects on the same aspect
        /// ids just before this conversion.
        /// </summary>
        private List<LegendItem> ToLegendItems(List<LegendMaker<SpreadingUnitView>.Item> items, RightType aspectRightType)
        {
            return items.Select(item => new LegendItem
            {
                MapLegendItem = new MapLegendItem
                {
                    AspectId = item.AspectId,
                    Percentage = item.Percentage,
                    Surface = item.Surface,
                    ThemeValue = item.Label
                },

                Aspect = new Common.Map.Representation.Aspect()
                {
                    Id = item.AspectId,
                    AspectSurface = AspectDataProvider.AspectFromId(item.AspectId).AspectSurface
                },

                AspectRightType = aspectRightType,
                SurfaceFormat = SurfaceFormat
            }).ToList();
        }

        private void ComputeCulturalPracticeLegend(IEnumerable<SpreadingUnitView> spreadingUnits)
        {
            // Loads every cultural practice, keyed by Id. ToDictionary throws if two entities
            // share an Id.
            var cultPractices = InstanceFor<PV.Core.Map.Spreading.LookupCulturalPracticeDataProvider>().GetEntities().ToDictionary(item => item.Id);

            var legendItems = new CulturalPracticeSpreadingUnitLegendMaker
            {
                DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                Inputs = spreadingUnits,

                CulturalPractices = cultPractices,
            }.GetItemLegends();

            var title = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.CulturalPractice");
            // Cultural-practice aspects are always read-only in the legend.
            var aspectRightType = RightType.Read;

            LoadAspects(legendItems.Select(item => item.AspectId));
            UpdateLegend(ToLegendItems(legendItems, aspectRightType), title, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
        }

        private void ComputThirdLegend(IEnumerable<SpreadingUnitView> spreadingUnits)
        {
            // The external thirds serve only to supply ids. The next call loads those ids as
            // land-lender external thirds at the edition-hierarchy level.
            var externalThirds = InstanceFor<LookupExternalThirdDataProvider>().GetEntities().ToDictionary(item => item.Id);

            var businessResult = InstanceFor<PV.Core.Third.LookupThirdDataProvider>().GetEntities(new Common.Third.LookupThirdFilter { IdsToLoad = new HashSet<Guid>(externalThirds.Keys), LoadingLevel = Common.LoadingLevel.EditionHierarchyList, ThirdCategories = ThirdCategories.ExternalThird, ThirdKinds = Common.Third.ThirdKinds.LandLender });

            var thirds = businessResult.Value.ToDictionary(item => item.Id);

            var legendItems = new ThirdSpreadingUnitLegendMaker
            {
                DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                Thirds = thirds,
                Inputs = spreadingUnits
            }.GetItemLegends();

            var title = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.LandLenderThird");
            // && binds tighter than ||, so Write is granted when either function has Write right
            // and passes IsRightTypeCreation. For example, Write on the first function without
            // creation, plus Write and creation on the second, still gives Write. Any other
            // combination gives Read.
            var aspectRightType = FunctionManager.Instance.GetFunction(Common.Right.FunctionsPV.Third.ModificationOfA3PW3W).RightType == RightType.Write && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, Common.Right.FunctionsPV.Third.ModificationOfA3PW3W) || FunctionManager.Instance.GetFunction(Common.Right.FunctionsPV.Third.ModificationOfA2A5).RightType == RightType.Write && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, Common.Right.FunctionsPV.Third.ModificationOfA2A5) ? RightType.Write : RightType.Read;
            LoadAspects(legendItems.Select(item => item.AspectId));
            UpdateLegend(ToLegendItems(legendItems, aspectRightType), title, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
        }

        private void ComputeFarmLegend(IEnumerable<SpreadingUnitView> spreadingUnits)
        {
            // Farms are requested only for the FarmId values of the given units. The result is
            // checked before its Value is turned into a dictionary.
            var farms = InstanceFor<LookupFarmDataProvider>().GetEntities(new LookupFarmFilter(spreadingUnits.Select(item => item.FarmId)));
            CheckBusinessResult(farms);

            var legendItems = new FarmSpreadingUnitLegendMaker
            {
                DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                Inputs = spreadingUnits,
                Farms = farms.Value.ToDictionary(item => item.Id)
            }.GetItemLegends();

            var title = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.Farm");
            // Uses the same Write-and-creation rule as the other themes, here for function "20".
            var aspectRightType = FunctionManager.Instance.GetFunction("20").RightType == RightType.Write && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20") ? RightType.Write : RightType.Read;
            LoadAspects(legendItems.Select(item => item.AspectId));
            UpdateLegend(ToLegendItems(legendItems, aspectRightType), title, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
        }

        private void ComputeCityLegend(IEnumerable<SpreadingUnitView> spreadingUnits)
        {
            // Units with an empty CityId are skipped, and the HashSet removes repeated cities. new
            // Guid throws a FormatException for any CityId that is not GUID text.
            var citiesId = new HashSet<Guid>(spreadingUnits.Where(spreadingUnit => !string.IsNullOrEmpty(spreadingUnit.CityId)).Select(spreadingUnit => new Guid(spreadingUnit.CityId)));
            // Only user data kinds are loaded. The entities come back as the return value, while
            // the status goes into result, which is checked after the dictionary is built.
            var businessResult = InstanceFor<CityDataProvider>().GetEntities(new Common.Location.CityFilter { DataKinds = DataKinds.User, IdsToLoad = citiesId, LoadingLevel = Common.LoadingLevel.EditionHierarchyList }, out var result);
            var cities = businessResult.ToDictionary(item => item.Id);
            CheckBusinessResult(result);

            var legendItems = new CitySpreadingUnitLegendMaker
            {
                DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                Cities = cities,
                Inputs = spreadingUnits
            }.GetItemLegends();

            var title = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.City");
            // Write only when the city modification function has Write right and passes
            // IsRightTypeCreation. Otherwise the city aspects are read-only.
            var aspectRightType = FunctionManager.Instance.GetFunction(Common.Right.FunctionsPV.CityManagement.ModificationOfA3VW3V).RightType == RightType.Write && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, Common.Right.FunctionsPV.CityManagement.ModificationOfA3VW3V) ? RightType.Write : RightType.Read;

            LoadAspects(legendItems.Select(item => item.AspectId));
            UpdateLegend(ToLegendItems(legendItems, aspectRightType), title, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String);
        }

        #endregion Legend Management

        /// <summary>
        /// The base initialisation runs first. The view is cast with as, so the assignments below
        /// expect a SpreadingUnitView. After the city and business kind are set, the SPE surfaces
        /// are initialised as the last step.
        /// </summary>
        public override void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            base.InitMapNewView(view, geoObject);

            var spreadingUnitView = view as SpreadingUnitView;

            // The city is resolved from the drawn geometry through the location provider.
            string cityId = CityHelper.GetCityId(geoObject, InstanceFor<LocationDataProvider>());

            // The city is assigned only when one was found and it is not the all-zero GUID text.
            // Otherwise the view keeps its existing CityId.
            if (!string.IsNullOrEmpty(cityId) && cityId != Guid.Empty.ToString())
            {
                spreadingUnitView.CityId = cityId;
            }

            // CurrentObjectBusinessKindToAdd must be set before a new object is drawn, because its
            // Id is read here without a null check.
            spreadingUnitView.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;

            InitSPESpreadingSurfaces(spreadingUnitView);
        }
    }
}
