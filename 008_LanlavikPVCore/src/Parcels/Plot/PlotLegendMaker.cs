/*
 * Builds the map legend for the plot input screen. MakeLegend reads the module's current theme and
 * picks one theme-specific builder. Each builder gathers ids from the module's current plots,
 * loads the matching reference entries and hands them to a dedicated legend maker. It then stores
 * the items, a localized header and the right to edit aspects in Result, and lookup outcomes are
 * gathered into Result.BusinessResult. Static helpers sum the surface of visible main plots and
 * format "label (unit)" headers for raster and numeric themes; create the object, call MakeLegend,
 * then read Result.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend.Field;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    internal class PlotLegendMaker
    {
        /// <summary>
        /// Read anew from the module on each access, so MakeLegend compares against the theme as it
        /// stands at call time.
        /// </summary>
        private Theme Theme
        {
            get { return module.CurrentTheme.Theme; }
        }

        /// <summary>
        /// The module's full plot list, before any visibility, geometry or trace filtering;
        /// builders that collect lookup ids from it can request entries for plots the legend inputs
        /// later leave out.
        /// </summary>
        private ListView<PlotView> CurrentPlots
        {
            get { return module.CurrentItems; }
        }

        /// <summary>
        /// Shared output of every builder. Items and LegendHeader are overwritten by the chosen
        /// builder, while BusinessResult only receives merges, so calling MakeLegend again on the
        /// same instance adds to the same BusinessResult.
        /// </summary>
        public PlotLegendMakerResult Result { get; private set; }

        private readonly InputPlotModule module;

        public PlotLegendMaker(InputPlotModule module)
        {
            this.module = module;
            Result = new PlotLegendMakerResult();
            // Starts read-only; most builders raise it to ReadWrite only after their right check,
            // while the mobility-aware ones copy a function's right type as it is.
            Result.AspectRightType = RightType.ReadOnly;
            Result.BusinessResult = new BusinessResult();
        }

        /// <summary>
        /// Dispatches on the current theme to exactly one builder. A theme with no branch here,
        /// such as the raster and numeric themes handled by the static header helpers, leaves
        /// Result as constructed: no items, no header and read-only aspects.
        /// </summary>
        public void MakeLegend()
        {
            if (Theme == Theme.CurrentCrop)
            {
                MakeCropLegend();
            }
            else if (Theme == Theme.PreviousCrop)
            {
                MakePreviousCropLegend();
            }
            else if (Theme == Theme.PreviousUndersownCrop)
            {
                MakePreviousUnderSownCropLegend();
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
            else if (Theme == Theme.AdviceMode)
            {
                MakeAdviceModeLegend();
            }
            else if (Theme == Theme.SensitiveArea)
            {
                MakeSensitiveAreaLegend();
            }
            else if (Theme == Theme.ProtectionKind)
            {
                MakeProtectionKindLegend();
            }
            else if (Theme == Theme.IrrigationKind)
            {
                MakeIrrigationKindLegend();
            }
            else if (Theme == Theme.SpecificAreaKind)
            {
                MakeSpecificAreaKindLegend();
            }
            else if (Theme == Theme.PACCrop)
            {
                MakePacCropLegend();
            }
        }

        /// <summary>
        /// No reference data is loaded here; CropPlotLegendMaker gets only the default aspect and
        /// the visible, non-trace plots that have a geometry.
        /// </summary>
        private void MakeCropLegend()
        {
            Result.Items = new CropPlotLegendMaker
                               {
                                   DefaultAspectId = GetDefaultAspectId(),
                                   Inputs = GetCurrentPlots(false)
                               }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.Crop");

            // Editing needs both ReadWrite on function "91" and the creation right on it, as
            // checked by HasCropRight.
            if (HasCropRight())
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakePacCropLegend()
        {

            // Every PAC crop is loaded, with no id filter and no BusinessResult to merge, and
            // indexed by Guid for the legend maker.
            Dictionary<Guid, LookupPACCrop> PACCrops = module.LookupPACCropDataProvider.GetEntities().ToDictionary(item => item.Id);

            Result.Items = new PACCropPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                PACCrops = PACCrops,
                Inputs = GetCurrentPlots(false)
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PACCrop");

            // A plain ReadWrite check on function "152", without the creation-right test used by
            // the crop, farm, city and variety legends.
            if (FunctionManager.Instance.GetFunction("152").RightType == RightType.ReadWrite)
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakeSpecificAreaKindLegend()
        {
            // Ids come from every plot in the module, skipping plots without a description or
            // without a specific area kind; the set removes duplicates so each kind is requested
            // once.
            HashSet<int> specifiqueAreaKindsId =
                new HashSet<int>(
                    CurrentPlots.Where(item => item.PlotDescription != null && item.PlotDescription.SpecificAreaKindId.HasValue).
                        Select(item => item.PlotDescription.SpecificAreaKindId.Value));

            BusinessResult businessResult;

            // Only those ids are loaded, with translations, and keyed by int id; the out
            // BusinessResult is merged into Result.BusinessResult for the caller to inspect.
            Dictionary<int, LookupSpecificAreaKind> specificAreaKinds = module.LookupSpecificAreaKindDataProvider.GetEntities(new LookupSpecificAreaKindFilter { IdsToLoad = specifiqueAreaKindsId, LoadingLevel = LoadingLevel.WithTranslations }, out businessResult).
                ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new SpecificAreaKindPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Inputs = GetCurrentPlots(false),
                SpecificAreaKinds = specificAreaKinds
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificAreaKindLabel");

            // Outside Direct mobility mode the aspect right mirrors function "152" whatever its
            // type; in Direct mode it stays ReadOnly.
            if (OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.Direct)
            {
                IFunction function = FunctionManager.Instance.GetFunction("152");

                Result.AspectRightType = function.RightType;
            }
        }

        private void MakeIrrigationKindLegend()
        {
            // Same pattern as the specific area kind legend: unique irrigation kind ids from
            // described plots, a filtered lookup with translations, then a merge of its
            // BusinessResult.
            HashSet<int> irrigationKindsId =
                new HashSet<int>(
                    CurrentPlots.Where(item => item.PlotDescription != null && item.PlotDescription.IrrigationKindId.HasValue).
                        Select(item => item.PlotDescription.IrrigationKindId.Value));

            BusinessResult businessResult;

            Dictionary<int, LookupIrrigationKind> irrigationKinds = module.LookupIrrigationKindDataProvider.GetEntities(new LookupIrrigationKindFilter { IdsToLoad = irrigationKindsId, LoadingLevel = LoadingLevel.WithTranslations }, out businessResult).
                ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new IrrigationKindPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Inputs = GetCurrentPlots(false),
                IrrigationKinds = irrigationKinds
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.IrrigationKindLabel");

            // Direct mode keeps ReadOnly; any other mode copies the right type of function "152".
            if (OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.Direct)
            {
                IFunction function = FunctionManager.Instance.GetFunction("152");

                Result.AspectRightType = function.RightType;
            }
        }

        private void MakeProtectionKindLegend()
        {
            // Unique protection kind ids, taken only from plots that have a description and a
            // protection kind set.
            HashSet<int> protectionKindsId =
                new HashSet<int>(
                    CurrentPlots.Where(item => item.PlotDescription != null && item.PlotDescription.ProtectionKindId.HasValue).
                        Select(item => item.PlotDescription.ProtectionKindId.Value));

            BusinessResult businessResult;

            // Loads only the collected ids with translations; entries are keyed by int id so the
            // legend maker can resolve each plot's kind.
            Dictionary<int, LookupProtectionKind> protectionKinds = module.LookupProtectionKindDataProvider.GetEntities(new LookupProtectionKindFilter { IdsToLoad = new HashSet<int>(protectionKindsId), LoadingLevel = LoadingLevel.WithTranslations }, out businessResult).
                ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new ProtectionKindPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Inputs = GetCurrentPlots(false),
                ProtectionKinds = protectionKinds
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ProtectionKindLabel");

            if (OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.Direct)
            {
                IFunction function = FunctionManager.Instance.GetFunction("152");

                Result.AspectRightType = function.RightType;
            }
        }

        private void MakeSensitiveAreaLegend()
        {
            BusinessResult businessResult;

            // No ids are collected here, unlike the other int-keyed lookups: every sensitive area
            // kind is loaded at the Complete loading level.
            Dictionary<int, LookupSensitiveArea> sensitiveAreas = module.LookupSensitiveAreaKindDataProvider.GetEntities(new LookupSensitiveAreaKindFilter { LoadingLevel = LoadingLevel.Complete }, out businessResult).
                ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new SensitiveAreaPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Inputs = GetCurrentPlots(false),
                SensitiveAreas = sensitiveAreas
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.IsSensitiveAreaLabel");

            if (OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.Direct)
            {
                IFunction function = FunctionManager.Instance.GetFunction("152");

                Result.AspectRightType = function.RightType;
            }
        }

        private void MakeAdviceModeLegend()
        {
            // Unique advice mode ids; plots without a description or without an advice mode
            // contribute nothing.
            HashSet<int> adviceModeIds =
                new HashSet<int>(
                    CurrentPlots.Where(item => item.PlotDescription != null && item.PlotDescription.AdviceModeId.HasValue).
                        Select(item => item.PlotDescription.AdviceModeId.Value));

            BusinessResult businessResult;

            Dictionary<int, LookupAdviceMode> adviceModes = module.LookupAdviceModeDataProvider.GetEntities(new LookupAdviceModeFilter { IdsToLoad = adviceModeIds, LoadingLevel = LoadingLevel.WithTranslations }, out businessResult).
                ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new AdviceModePlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Inputs = GetCurrentPlots(false),
                AdviceModes = adviceModes
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.AdviceModeLabel");

            if (OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.Direct)
            {
                IFunction function = FunctionManager.Instance.GetFunction("152");

                Result.AspectRightType = function.RightType;
            }
        }

        private void MakeOADFertilizingLegend()
        {
            // Loads every OAD fertilizing entry unfiltered and keys them by Guid; no
            // BusinessResult is produced here.
            Dictionary<Guid, LookupOADFertilizing> OADFertilizings = module.LookupOADFertilizingDataProvider.GetEntities()
                .ToDictionary(item => item.Id);

            Result.Items = new OADFertilizingPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                OADFertilizings = OADFertilizings,
                Inputs = GetCurrentPlots(false)
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.OADFertilizing");

            // Editing depends on a ReadWrite right for function "212" alone.
            if (FunctionManager.Instance.GetFunction("212").RightType == RightType.ReadWrite)
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakeIsletLegend()
        {
            // Trace plots are kept for islets. The query is deferred, so each later Select or
            // Where filters the module's plot list again.
            IEnumerable<PlotView> currentPlots = GetCurrentPlots(true);

            // PlotDescription is read without a null check, so each visible plot with geometry
            // must have one; Distinct passes each farm once.
            List<Guid> farmIds = currentPlots.Select(plot => plot.PlotDescription.FarmId).Distinct().ToList();

            HashSet<Guid> islettIds = new HashSet<Guid>(currentPlots.Where(f => f.PlotDescription.IsletId.HasValue).Select(plot => plot.PlotDescription.IsletId.Value));

            // HarvestYearId takes the first distinct year among the plots, so with plots from two
            // years only one is queried, and with no plots it is the default value of its type.
            BusinessResult<IEnumerable<LookupIslet>> businessResult = module.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntities(new LookupIsletQuery
            {
                FarmIds = farmIds,
                HarvestYearId = currentPlots.Select(item => item.PlotDescription.HarvestYearId).Distinct().FirstOrDefault(),
                IdsToLoad = islettIds,
            });

            // Islets are keyed by Guid; ToDictionary needs Value to be non-null and its ids to be
            // unique.
            Dictionary<Guid, LookupIslet> islets = businessResult.Value.ToDictionary(item => item.Id);
            Result.BusinessResult.Merge(businessResult);

            Result.Items = new IsletPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Islets = islets,
                Inputs = currentPlots
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Islet");

            // Editing depends on a ReadWrite right for function "24" only.
            if (FunctionManager.Instance.GetFunction("24").RightType == RightType.ReadWrite)
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakeFarmLegend()
        {
            // Farm ids are taken from visible plots with geometry, trace plots included, and
            // passed to the filter without removing duplicates.
            BusinessResult<List<LookupFarm>> businessResult = module.LookupFarmDataProvider.GetEntities(new LookupFarmFilter(GetCurrentPlots(true).Select(item => item.PlotDescription.FarmId)));
            // This result goes to module.CheckBusinessResult instead of being merged into
            // Result.BusinessResult as the other lookups are.
            module.CheckBusinessResult(businessResult);

            Dictionary<Guid, LookupFarm> farms = businessResult.Value.ToDictionary(item => item.Id);

            // GetCurrentPlots(true) is called again for Inputs; both calls are deferred queries
            // over the same list, so they see the same plots as long as the list is unchanged.
            Result.Items = new FarmPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Farms = farms,
                Inputs = GetCurrentPlots(true)
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Farm");

            // Editing requires both ReadWrite on function "20" and the creation right reported by
            // FunctionManagerClientHelper for that same function.
            bool isFunctionRight = FunctionManager.Instance.GetFunction("20").RightType == RightType.ReadWrite;

            if (isFunctionRight && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakeCityLegend()
        {
            IEnumerable<PlotView> currentPlots = GetCurrentPlots(true);

            BusinessResult businessResult;

            // CityId is kept as a string; each non-empty value is parsed with the Guid
            // constructor, which throws FormatException for text that is not a Guid. The set drops
            // repeated cities.
            HashSet<Guid> idsCities = new HashSet<Guid>(currentPlots.Where(plot => !string.IsNullOrEmpty(plot.PlotDescription.CityId)).Select(plot => new Guid(plot.PlotDescription.CityId)));

            // Only cities in use with those ids are loaded, with translations.
            Dictionary<Guid, CityPV> cities = module.CityDataProvider.GetEntities(new CityFilter { DataKinds = DataKinds.InUse, IdsToLoad = idsCities, LoadingLevel = LoadingLevel.WithTranslations }, out businessResult)
                .ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new CityPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Cities = cities,
                Inputs = currentPlots
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.City");

            // Same two-part right check as the farm legend, on function "31".
            bool isFunctionRight = FunctionManager.Instance.GetFunction("31").RightType == RightType.ReadWrite;

            if (isFunctionRight && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance,
                "31"))
                {
                    Result.AspectRightType = RightType.ReadWrite;
                }
        }

        private void MakeVarietyLegend()
        {
            // Variety ids come from the crop part of every plot, including trace plots that the
            // legend inputs below exclude.
            HashSet<Guid> varietyIds =
                new HashSet<Guid>(
                    CurrentPlots.Where(item => item.PlotCrop != null && item.PlotCrop.VarietyId.HasValue).
                        Select(item => item.PlotCrop.VarietyId.Value));

            BusinessResult businessResult;
            // Loads the in-use varieties with those ids, with translations, and merges the
            // lookup's BusinessResult.
            Dictionary<Guid, LookupVariety> varieties = module.LookupVarietyDataProvider.GetEntities(new LookupVarietyFilter { IdsToLoad = varietyIds, DataKinds = DataKinds.InUse, LoadingLevel = LoadingLevel.WithTranslations }, out businessResult).
                ToDictionary(item => item.Id);

            Result.BusinessResult.Merge(businessResult);

            Result.Items = new VarietyPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                Varieties = varieties,
                Inputs = GetCurrentPlots(false)
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.Variety");

            // Two-part right check on function "92": ReadWrite and creation.
            bool isFunctionRight = FunctionManager.Instance.GetFunction("92").RightType == RightType.ReadWrite;

            if (isFunctionRight && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92"))
                {
                    Result.AspectRightType = RightType.ReadWrite;
                }
        }

        private void MakeSoilKindLegend()
        {
            // All soil kinds are loaded with no filter and keyed by Guid.
            Dictionary<Guid, LookupSoilKind> soilKinds = module.LookupSoilKindDataProvider.GetEntities()
                .ToDictionary(item => item.Id);

            Result.Items = new SoilKindPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                SoilKinds = soilKinds,
                Inputs = GetCurrentPlots(false)
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SoilKind");

            if (FunctionManager.Instance.GetFunction("152").RightType == RightType.ReadWrite)
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakePreviousUnderSownCropLegend()
        {
            // Main plots, traces included, are the legend inputs; under-sown plots are matched
            // against them.
            IEnumerable<PlotView> mainPlots = GetCurrentMainPlots(true);

            // PlotCrop is read without a null check, so every plot in the module needs one; no
            // visibility, geometry or trace filter is applied to under-sown plots.
            IEnumerable<PlotView> underSownPlots = CurrentPlots.Where(item => item.PlotCrop.PVPlotKind == PVPlotKinds.PreviousUnderSown);

            // Under-sown plots are keyed by MainPlotId so each main plot can find its companion;
            // ToDictionary throws ArgumentException if two under-sown plots name the same main
            // plot.
            Result.Items = new PreviousUnderSownCropPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                PreviousUnderSownPlots = underSownPlots.ToDictionary(item => item.PlotCrop.MainPlotId),
                Inputs = mainPlots
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LongPreviousUndersownCrop");

            if (HasCropRight())
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        private void MakePreviousCropLegend()
        {
            // Previous crops are shown for non-trace main plots only.
            IEnumerable<PlotView> mainPlots = GetCurrentMainPlots(false);

            // Maps each main plot id to its previous plot, or to null when it has none.
            Dictionary<Guid, Common.Parcels.Plot.Plot> previousPlots = GetPreviousPlotByPlot(mainPlots);


            Result.Items = new PreviousCropPlotLegendMaker
            {
                DefaultAspectId = GetDefaultAspectId(),
                PreviousPlots = previousPlots,
                Inputs = mainPlots
            }.GetItemLegends();

            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PreviousCrop");

            if (HasCropRight())
            {
                Result.AspectRightType = RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Builds a map from each given plot id to its loaded previous plot. Example: plots A
        /// (previous P) and B (no previous) give {A: P, B: null} after one service call that loads
        /// P.
        /// </summary>
        private Dictionary<Guid, Common.Parcels.Plot.Plot> GetPreviousPlotByPlot(IEnumerable<PlotView> plots)
        {
            Dictionary<Guid, Common.Parcels.Plot.Plot> idPreviousPlot = new Dictionary<Guid, Common.Parcels.Plot.Plot>();

            HashSet<Guid> previousPlotIds =
                new HashSet<Guid>(
                    plots.Where(f => f.PlotDescription != null && f.PlotDescription.PreviousPlotId.HasValue).
                        Select(f2 => f2.PlotDescription.PreviousPlotId.Value));

            // Every plot gets a null entry first, so the map has a key for each input plot even
            // when nothing is loaded; Add throws if the same plot id appears twice.
            foreach (PlotView plot in plots)
            {
                idPreviousPlot.Add(plot.Id, null);
            }


            // With no previous ids, the service call is skipped and all entries stay null.
            if (!previousPlotIds.Any())
            {
                return idPreviousPlot;
            }

            PlotCollection previousPlots = LoadPlots(previousPlotIds);

            foreach (PlotView plot in plots)
            {
                // Plots without a PreviousPlotId compare unequal to every id and keep null; the
                // linear search makes this step proportional to input plots times loaded previous
                // plots.
                idPreviousPlot[plot.Id] = previousPlots.FirstOrDefault(pF => pF.Id == plot.PlotDescription.PreviousPlotId);
            }

            return idPreviousPlot;
        }

        /// <summary>
        /// Loads plots by id through the input plot service, asking for description and crop
        /// information with translations; the BusinessResult is merged into Result and its value is
        /// returned.
        /// </summary>
        private PlotCollection LoadPlots(HashSet<Guid> ids)
        {
            Int32 totalPages;
            PlotFilter filter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.WithTranslations,
                Ids = ids
            };

            BusinessResult<PlotCollection> businessResult = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(filter, PlotInfoLevels.Description | PlotInfoLevels.Crop, out totalPages);

            Result.BusinessResult.Merge(businessResult);

            return businessResult.Value;
        }

        /// <summary>
        /// Both variants keep only plots visible in the master list that have a geometry; withTrace
        /// false also drops trace plots. The result is a deferred query, evaluated on each
        /// enumeration.
        /// </summary>
        private IEnumerable<PlotView> GetCurrentPlots(bool withTrace)
        {
            if (withTrace)
            {
                return CurrentPlots.Where(item => item.IsVisibleInMaster && item.HasGeometry);
            }
            else
            {
                return CurrentPlots.Where(item => item.IsVisibleInMaster && item.HasGeometry && !item.IsTrace);
            }
        }

        /// <summary>
        /// Restricts GetCurrentPlots to plots of kind Main; PlotCrop must be present on every plot
        /// that passes the first filter.
        /// </summary>
        private IEnumerable<PlotView> GetCurrentMainPlots(bool withTrace)
        {
            return GetCurrentPlots(withTrace).Where(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Main);
        }

        /// <summary>
        /// Asks the aspect provider for the default aspect of the theme variable set on the current
        /// map sheet; each builder calls it once for its legend maker.
        /// </summary>
        private Guid GetDefaultAspectId()
        {
            return module.AspectDataProvider.GetDefaultAspect(module.MapCategorySheetView.MapSheetSettings.ThemeVariableId);
        }

        /// <summary>
        /// Shared by the crop, previous crop and previous under-sown legends: true only when
        /// function "91" is ReadWrite and the creation check on it also passes; &amp;&amp; skips
        /// the second check otherwise.
        /// </summary>
        private static bool HasCropRight()
        {
            bool isFunctionRight = FunctionManager.Instance.GetFunction("91").RightType == RightType.ReadWrite;

            return isFunctionRight && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91");

        }

        /// <summary>
        /// Sums the surface of visible main plots with geometry, trace plots included. A missing
        /// surface counts as zero: surfaces 2.5, none and 4 give 6.5, and no matching plots give 0.
        /// </summary>
        internal static decimal GetSauSurface(InputPlotModule module)
        {
            return module.CurrentItems.Where(item => item.IsVisibleInMaster && item.HasGeometry && item.PlotCrop.PVPlotKind == PVPlotKinds.Main).Sum(item => item.PlotSurfaces.Surface.GetValueOrDefault());
        }

        /// <summary>
        /// Maps the eight raster themes listed to a resource key; any other theme throws
        /// NotSupportedException before the unit is read.
        /// </summary>
        public static string GetRasterThemeValueHeader(Theme theme, LookupUnit unit)
        {
            String resourceKey = string.Empty;
            switch (theme)
            {
                case Theme.PrecoN:
                    resourceKey = "ReferenceResources.PV.Variable.PrecoNTheme";
                    break;
                case Theme.PrecoP:
                    resourceKey = "ReferenceResources.PV.Variable.PrecoPTheme";
                    break;
                case Theme.PrecoK:
                    resourceKey = "ReferenceResources.PV.Variable.PrecoKTheme";
                    break;
                case Theme.SoilCa:
                    resourceKey = "ReferenceResources.PV.Variable.SoilCaTheme";
                    break;
                case Theme.SoilK:
                    resourceKey = "ReferenceResources.PV.Variable.SoilKTheme";
                    break;
                case Theme.SoilMg:
                    resourceKey = "ReferenceResources.PV.Variable.SoilMgTheme";
                    break;
                case Theme.SoilP:
                    resourceKey = "ReferenceResources.PV.Variable.SoilPTheme";
                    break;
                case Theme.SoilPh:
                    resourceKey = "ReferenceResources.PV.Variable.SoilPhTheme";
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Invariant culture keeps the format fixed: a label L and a unit symbol S give "L
            // (S)".
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", ApplicationResources.Instance.GetString(resourceKey), unit.Symbol);
        }

        /// <summary>
        /// Builds the header for numeric themes. The unit is resolved before the switch, so the
        /// lookup runs even for a theme that then throws NotSupportedException.
        /// </summary>
        public static string GetNumericThemeValueHeader(Theme theme, Windows.Data.Internal.IUIModule module, Guid unitId)
        {
            String resourceKey = string.Empty;

            LookupUnit unit = NumericLegendHelper.GetUnit(module, unitId);
            String unitSymbol = unit.Symbol;

            switch (theme)
            {
                case Theme.RealizedYield1:
                    resourceKey = "ReferenceResources.PV.Variable.RealizedYield1Theme";
                    break;
                case Theme.RealizedYield2:
                    resourceKey = "ReferenceResources.PV.Variable.RealizedYield2Theme";
                    break;
                case Theme.IntakeDoseN:
                    resourceKey = "ReferenceResources.PV.Variable.IntakeDoseNTheme";
                    break;
                case Theme.DoseAfterIntakeN:
                    resourceKey = "ReferenceResources.PV.Variable.DoseAfterIntakeNTheme";
                    break;
                case Theme.DirectMargin:
                    resourceKey = "ReferenceResources.PV.Variable.DirectMarginTheme";
                    break;
                case Theme.GrossMargin:
                    resourceKey = "ReferenceResources.PV.Variable.GrossMarginTheme";
                    break;
                case Theme.HerbicideCost:
                    resourceKey = "ReferenceResources.PV.Variable.HerbicideCostTheme";
                    break;
                case Theme.FungicideCost:
                    resourceKey = "ReferenceResources.PV.Variable.FungicideCostTheme";
                    break;
                case Theme.InsecticideCost:
                    resourceKey = "ReferenceResources.PV.Variable.InsecticideCostTheme";
                    break;
                case Theme.IFTHerbicide:
                    resourceKey = "ReferenceResources.PV.Variable.IFTHerbicideTheme";
                    break;
                case Theme.IFTWithoutHerbicide:
                    resourceKey = "ReferenceResources.PV.Variable.IFTWithoutHerbicideTheme";
                    break;
                default:
                    throw new NotSupportedException();
            }

            // IntakeDoseN and DoseAfterIntakeN show the fertilizer unit derived from the base
            // unit, cost and margin themes show the currency unit derived from it, and yield and
            // IFT themes keep the base unit's own symbol.
            if (theme == Theme.IntakeDoseN ||
                theme == Theme.DoseAfterIntakeN)
            {
                unitSymbol = NumericLegendHelper.GetFertiUnit(module, unit).Symbol;
            }
            else if (theme == Theme.DirectMargin ||
                theme == Theme.GrossMargin ||
                theme == Theme.HerbicideCost ||
                theme == Theme.FungicideCost ||
                theme == Theme.InsecticideCost)
            {
                unitSymbol = NumericLegendHelper.GetCurrencyUnit(unit).Symbol;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", ApplicationResources.Instance.GetString(resourceKey), unitSymbol);
        }
    }
}
