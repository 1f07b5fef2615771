/*
 * Builds the map legend for the fertilizing plot input module, choosing one legend kind from the
 * module's current theme. MakeLegend dispatches on the theme to a private builder, and each
 * builder follows the same pattern. It takes the visible plots that have geometry, loads the
 * lookup entities they refer to, and hands both to a theme-specific legend maker together with the
 * default aspect id. It then sets the header text and may raise the aspect right from Read to
 * Creation. Load diagnostics from the lookup providers accumulate in Result.BusinessResult. Two
 * static helpers compute the total SAU surface and the header for numeric dose themes.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unit = Lanlavik.PV.Common.List.Unit.LookupUnit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common;
using FertiPlotView = Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView;

namespace Lanlavik.PV.Core.Fertilizing
{
    internal class FertiPlotLegendMaker
    {
        /// <summary>
        /// Module supplying the current theme, the plot list, data providers and filter settings;
        /// every builder reads from it at call time.
        /// </summary>
        private readonly InputFertiModule _module;
        private Theme Theme => _module.CurrentTheme.Theme;
        private ListView<FertiPlotView> CurrentFertiPlots => _module.CurrentItems;
        /// <summary>
        /// Filled by MakeLegend; holds the legend items, header, the aspect right and merged load
        /// diagnostics.
        /// </summary>
        public FertiPlotLegendMakerResult Result { get; private set; }

        /// <summary>
        /// Result starts with Read rights and an empty BusinessResult, so a builder that loads
        /// nothing or lacks rights still leaves a usable result.
        /// </summary>
        public FertiPlotLegendMaker(InputFertiModule module)
        {
            _module = module;
            Result = new FertiPlotLegendMakerResult();
            Result.AspectRightType = RightType.Read;
            Result.BusinessResult = new BusinessResult();
        }

        /// <summary>
        /// Call after the module's theme and items are set. A theme not listed here, numeric dose
        /// themes included, leaves Result as the constructor made it: no items, no header, Read
        /// rights.
        /// </summary>
        public void MakeLegend()
        {
            if (Theme == Theme.Crop)
            {
                MakeCropLegend();
            }
            else if (Theme == Theme.PreviousCrop)
            {
                MakePreviousCropLegend();
            }
            else if (Theme == Theme.PreviousUndersownCrop)
            {
                MakePreviousUndersownCropLegend();
            }
            else if (Theme == Theme.SoilKind)
            {
                MakeSoilKindLegend();
            }
            else if (Theme == Theme.Variety)
            {
                MakeVarietyLegend();
            }
            else if (Theme == Theme.City)
            {
                MakeCityLegend();
            }
            else if (Theme == Theme.Farm)
            {
                MakeFarmLegend();
            }
            else if (Theme == Theme.Islet)
            {
                MakeIsletLegend();
            }
            else if (Theme == Theme.OADFertilizing)
            {
                MakeOADFertilizingLegend();
            }
        }
        /// <summary>
        /// Crop legend: crops referenced by the visible plots, keyed by id, are passed with the
        /// plots to the crop legend maker.
        /// </summary>
        private void MakeCropLegend()
        {
            // Kept in a variable so the crop query and the legend maker enumerate the same filter;
            // the sequence is lazy and re-runs the Where on each enumeration.
            var currentFertiPlots = GetCurrentFertiPlots();
            Result.Items = new CropFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Crops = GetCropByFertiPlot(currentFertiPlots),
                Inputs = currentFertiPlots
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Crop");
            // The three crop-based legends (crop, previous crop, previous undersown crop) share
            // one right check through HasCropRight.
            if (HasCropRight())
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Collects the distinct non-null crop ids of the plots and loads only those crops, live
        /// and at basic level, with range and yield info. Plots without a crop add nothing, so an
        /// empty plot list gives an empty id set.
        /// </summary>
        private Dictionary<Guid, LookupCrop> GetCropByFertiPlot(IEnumerable<FertiPlotView> fertiPlots)
        {
            var cropIds = new HashSet<Guid>(fertiPlots.Where(item => item.FertiPlotDescription.CropId.HasValue).Select(item => item.FertiPlotDescription.CropId.Value));
            var cropDataProvider = _module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
            var query = new LookupCropFilter
            {
                IdsToLoad = cropIds,
                DataKinds = DataKinds.Alive,
                LoadingLevel = LoadingLevel.Basic,
                CropInfoLevels = LookupCropInfoLevels.Range | LookupCropInfoLevels.Yield
            };
            // ToDictionary throws if the provider returns two entities with the same Id; the
            // HashSet only removes duplicates from the requested ids.
            var croppingPlanes = cropDataProvider.GetEntities(query, out BusinessResult businessResult).ToDictionary(item => item.Id);
            // Provider diagnostics are merged rather than thrown, so a failed load still produces
            // a legend, possibly with fewer entries.
            Result.BusinessResult.Merge(businessResult);
            return croppingPlanes;
        }
        /// <summary>
        /// OAD fertilizing legend: loads every entity from the provider, not only those referenced
        /// by the plots, so the dictionary does not depend on the current plot list.
        /// </summary>
        private void MakeOADFertilizingLegend()
        {
            var OADFertilizings = _module.InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description)
                .GetEntities()
                .ToDictionary(item => item.Id);
            Result.Items = new OADFertilizingFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                OADFertilizings = OADFertilizings,
                Inputs = GetCurrentFertiPlots()
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.OADFertilizing");
            // Unlike most other builders, this right check consults only the function's RightType,
            // not FunctionManagerClientHelper.
            if (FunctionManager.Instance.GetFunction("212").RightType == RightType.Creation)
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Islet legend: islets referenced by the visible plots, loaded for the module's default
        /// harvest year and farms.
        /// </summary>
        private void MakeIsletLegend()
        {
            var currentFertiPlots = GetCurrentFertiPlots();
            Result.Items = new IsletFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Islets = GetIsletByFertiPlot(currentFertiPlots),
                Inputs = currentFertiPlots
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Islet");
            if (FunctionManager.Instance.GetFunction("24").RightType == RightType.Creation)
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Besides the referenced islet ids, the query is restricted by the harvest year and farm
        /// ids of the module's default filter settings, so an islet outside those settings gets no
        /// entry in the dictionary.
        /// </summary>
        private Dictionary<Guid, LookupIslet> GetIsletByFertiPlot(IEnumerable<FertiPlotView> fertiPlots)
        {
            var isletIds = new HashSet<Guid>(fertiPlots.Where(item => item.FertiPlotDescription.IsletId.HasValue).Select(item => item.FertiPlotDescription.IsletId.Value));
            var isletDataProvider = _module.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description);
            var query = new LookupIsletQuery
            {
                IdsToLoad = isletIds,
                HarvestYearId = _module.FertiPlotFilter.DefaultFilterSettings.HarvestYearId,
                FarmIds = _module.FertiPlotFilter.DefaultFilterSettings.FarmIds
            };
            var isletByIsletIdDict = isletDataProvider.GetEntities(query, out BusinessResult businessResult).ToDictionary(item => item.Id);
            Result.BusinessResult.Merge(businessResult);
            return isletByIsletIdDict;
        }
        /// <summary>
        /// Farm legend: farm lookup goes through the module's own farm provider and returns its
        /// result object instead of an out parameter.
        /// </summary>
        private void MakeFarmLegend()
        {
            // Farm ids are passed as-is, without removing duplicates or null checks, to the
            // LookupFarmFilter constructor.
            var businessResult = _module.LookupFarmDataProvider.GetEntities(new LookupFarmFilter(GetCurrentFertiPlots().Select(item => item.FertiPlotDescription.FarmId)));
            // Diagnostics here go through the module's CheckBusinessResult and are not merged into
            // Result.BusinessResult, unlike the other lookups.
            _module.CheckBusinessResult(businessResult);

            Result.Items = new FarmFertiPlotLegendMaker()
            {
                DefaultAspectId = GetDefaultAspectId(),
                Farms = businessResult.Value.ToDictionary(item => item.Id),
                Inputs = GetCurrentFertiPlots(),
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Farm");
            // Creation rights require both the function's RightType and the client-side helper
            // check to agree.
            if (FunctionManager.Instance.GetFunction("20").RightType == RightType.Creation && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// City legend: cities referenced by the visible plots, loaded live at basic level.
        /// </summary>
        private void MakeCityLegend()
        {
            var currentFertiPlots = GetCurrentFertiPlots();
            Result.Items = new CityFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Cities = GetCityByFertiPlot(currentFertiPlots),
                Inputs = currentFertiPlots
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.City");
            if (FunctionManager.Instance.GetFunction("31").RightType == RightType.Creation && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31"))
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// City ids are stored on the plot description as strings; plots with a null or empty
        /// CityId are skipped before parsing.
        /// </summary>
        private Dictionary<Guid, Common.List.City.CityPV> GetCityByFertiPlot(IEnumerable<FertiPlotView> fertiPlots)
        {
            // new Guid throws FormatException for a non-empty string that is not a valid Guid,
            // which would abort the whole legend build.
            var cityIds = new HashSet<Guid>(fertiPlots.Where(item => !string.IsNullOrEmpty(item.FertiPlotDescription.CityId)).Select(item => new Guid(item.FertiPlotDescription.CityId)));
            var cityDataProvider = _module.InstanceFor<CityDataProvider>(CityDataProvider.Description);
            var query = new CityFilter
            {
                DataKinds = DataKinds.Alive,
                IdsToLoad = cityIds,
                LoadingLevel = LoadingLevel.Basic
            };
            var cities = cityDataProvider.GetEntities(query, out BusinessResult businessResult).ToDictionary(item => item.Id);
            Result.BusinessResult.Merge(businessResult);
            return cities;
        }
        /// <summary>
        /// Variety legend: varieties referenced by the visible plots, loaded live at basic level.
        /// </summary>
        private void MakeVarietyLegend()
        {
            var currentFertiPlots = GetCurrentFertiPlots();
            Result.Items = new VarietyFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Varieties = GetVarietyByFertiPlot(currentFertiPlots),
                Inputs = currentFertiPlots
            }.GetItemLegends();
            // The resource key contains an %Activity% placeholder; the string is requested with
            // that key as written.
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.InputFertiForm.Variety");
            if (FunctionManager.Instance.GetFunction("92").RightType == RightType.Creation && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92"))
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Same pattern as the crop lookup but without crop info levels: distinct non-null variety
        /// ids, then a dictionary keyed by entity id.
        /// </summary>
        private Dictionary<Guid, LookupVariety> GetVarietyByFertiPlot(IEnumerable<FertiPlotView> fertiPlots)
        {
            var varietyIds = new HashSet<Guid>(fertiPlots.Where(item => item.FertiPlotDescription.VarietyId.HasValue).Select(item => item.FertiPlotDescription.VarietyId.Value));
            var varietyDataProvider = _module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);
            var query = new LookupVarietyFilter
            {
                IdsToLoad = varietyIds,
                DataKinds = DataKinds.Alive,
                LoadingLevel = LoadingLevel.Basic,
            };
            var varietyByVarietyIdDict = varietyDataProvider.GetEntities(query, out BusinessResult businessResult).ToDictionary(item => item.Id);
            Result.BusinessResult.Merge(businessResult);
            return varietyByVarietyIdDict;
        }
        /// <summary>
        /// Soil kind legend: like the OAD legend, loads all soil kinds from the provider regardless
        /// of which plots reference them.
        /// </summary>
        private void MakeSoilKindLegend()
        {
            var soilKinds = _module.InstanceFor<LookupSoilKindDataProvider>(LookupSoilKindDataProvider.Description)
                .GetEntities()
                .ToDictionary(item => item.Id);
            Result.Items = new SoilKindFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                SoilKinds = soilKinds,
                Inputs = GetCurrentFertiPlots()
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.SoilKind");
            // Right check uses only the function's RightType, without the client helper.
            if (FunctionManager.Instance.GetFunction("152").RightType == RightType.Creation)
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Previous undersown crop legend: uses the crop provider, but the ids come from
        /// UndersownCropId.
        /// </summary>
        private void MakePreviousUndersownCropLegend()
        {
            var currentFertiPlots = GetCurrentFertiPlots();
            Result.Items = new PreviousUndersownCropFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                UndersownCrops = GetPreviousUndersownCropByFertiPlot(currentFertiPlots),
                Inputs = currentFertiPlots
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PreviousUndersownCrop");
            if (HasCropRight())
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Identical query to GetCropByFertiPlot except that ids are taken from UndersownCropId, so
        /// both return LookupCrop dictionaries from the same provider.
        /// </summary>
        private Dictionary<Guid, LookupCrop> GetPreviousUndersownCropByFertiPlot(IEnumerable<FertiPlotView> fertiPlots)
        {
            var cropIds = new HashSet<Guid>(fertiPlots.Where(item => item.FertiPlotDescription.UndersownCropId.HasValue).Select(item => item.FertiPlotDescription.UndersownCropId.Value));
            var cropDataProvider = _module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
            var query = new LookupCropFilter
            {
                IdsToLoad = cropIds,
                DataKinds = DataKinds.Alive,
                LoadingLevel = LoadingLevel.Basic,
                CropInfoLevels = LookupCropInfoLevels.Range | LookupCropInfoLevels.Yield
            };
            Dictionary<Guid, LookupCrop> cropByCropIdDict = cropDataProvider.GetEntities(query, out BusinessResult businessResult).ToDictionary(item => item.Id);
            Result.BusinessResult.Merge(businessResult);
            return cropByCropIdDict;
        }
        /// <summary>
        /// Previous crop legend: crops referenced through PreviousCropId.
        /// </summary>
        private void MakePreviousCropLegend()
        {
            var currentFertiPlots = GetCurrentFertiPlots();
            Result.Items = new PreviousCropFertiPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                PreviousCrops = GetPreviousCropByFertiPlot(currentFertiPlots),
                Inputs = currentFertiPlots
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PreviousCrop");
            if (HasCropRight())
            {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Same crop query again, keyed on PreviousCropId; plots without a previous crop contribute
        /// no id.
        /// </summary>
        private Dictionary<Guid, LookupCrop> GetPreviousCropByFertiPlot(IEnumerable<FertiPlotView> fertiPlots)
        {
            var cropIds = new HashSet<Guid>(fertiPlots.Where(item => item.FertiPlotDescription.PreviousCropId.HasValue).Select(item => item.FertiPlotDescription.PreviousCropId.Value));
            var cropDataProvider = _module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
            var query = new LookupCropFilter
            {
                IdsToLoad = cropIds,
                DataKinds = DataKinds.Alive,
                LoadingLevel = LoadingLevel.Basic,
                CropInfoLevels = LookupCropInfoLevels.Range | LookupCropInfoLevels.Yield
            };
            var cropByCropIdDict = cropDataProvider.GetEntities(query, out BusinessResult businessResult).ToDictionary(item => item.Id);
            Result.BusinessResult.Merge(businessResult);
            return cropByCropIdDict;
        }

        /// <summary>
        /// A plot takes part in any legend only if it is visible in the master list and has
        /// geometry. Example: of three plots, one hidden and one without geometry, only the third
        /// is counted.
        /// </summary>
        private IEnumerable<FertiPlotView> GetCurrentFertiPlots()
        {
            return CurrentFertiPlots.Where(item => item.IsVisibleInMaster && item.HasGeometry);
        }
        /// <summary>
        /// Default aspect for the theme variable currently set on the module's map sheet; every
        /// builder requests it once before creating its legend maker.
        /// </summary>
        private Guid GetDefaultAspectId()
        {
            return _module.AspectDataProvider.GetDefaultAspect(_module.MapCategorySheetView.MapSheetSettings.ThemeVariableId);
        }
        /// <summary>
        /// A creation right holds only when both the function's RightType and
        /// FunctionManagerClientHelper report Creation.
        /// </summary>
        private static bool HasCropRight()
        {
            return FunctionManager.Instance.GetFunction("91").RightType == RightType.Creation && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91");
        }

        /// <summary>
        /// Sums Surface over the visible plots with geometry whose kind is SAU; a plot with no
        /// surface value counts as 0, and no matching plots give 0.
        /// </summary>
        internal static decimal GetSauSurface(InputFertiModule module)
        {
            return module.CurrentItems.Where(item => item.IsVisibleInMaster && item.HasGeometry && item.FertiPlotDescription.PVPlotKind == PVPlotKinds.SAU)
                .Sum(item => item.PlotSurfaces.Surface.GetValueOrDefault());
        }

        /// <summary>
        /// Header for numeric dose themes: the localized variable name followed by the unit symbol
        /// in parentheses. Only Dose and DoseAfterIntake are accepted.
        /// </summary>
        public static string GetNumericThemeValueHeader(Theme theme, Lanlavik.Windows.Data.Internal.IUIModule module, Guid unitId)
        {
            var variableKey = string.Empty;
            // The unit is resolved before the theme is checked, so an unsupported theme still
            // triggers this lookup before the exception.
            Unit unit = NumericLegendHelper.GetUnit(module, unitId);
            var unitSymbol = unit.Symbol;
            switch (theme)
            {
                case Theme.Dose:
                    variableKey = "ReferenceResources.PV.Variable.IntakeDoseNTheme";
                    break;
                case Theme.DoseAfterIntake:
                    variableKey = "ReferenceResources.PV.Variable.DoseAfterIntakeNTheme";
                    break;
                default:
                    // Any other theme raises NotSupportedException, so callers must pass only the
                    // two dose themes.
                    throw new NotSupportedException();
            }

            if (theme == Theme.Dose || theme == Theme.DoseAfterIntake)
            {
                // A unit that is not per hectare is shown relative to the module's U unit. For
                // example, with U symbol A and unit symbol B the symbol becomes "A/B"; a
                // per-hectare unit keeps its own symbol.
                if (unit.UnitKinds != Lanlavik.PV.Common.List.Unit.UnitKinds.PerHectare)
                {
                    var unitU = NumericLegendHelper.GetUnitU(module);
                    unitSymbol = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", unitU.Symbol, unit.Symbol);
                }
            }

            // Invariant culture fixes the "name (symbol)" layout; only the resource string itself
            // is localized.
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", ApplicationResources.Instance.GetString(variableKey), unitSymbol);
        }
    }
}
