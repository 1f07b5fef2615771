/*
 * Builds the map legend for the planted-grape input module, based on the module's current theme.
 * MakeLegend dispatches to one of five builders. Each builder collects the ids referenced by
 * current items that have a map object, loads the matching lookup entities by id, and passes them,
 * the filtered items and the default aspect id to a theme-specific maker whose item legends become
 * Result.Items. A failed load is merged into Result.BusinessResult and ends the builder early.
 * Result starts with read right and is raised to creation when the function manager grants
 * creation for the theme's function code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Claim;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Naming;
using Lanlavik.PV.Core.List.Rootstock;
using Lanlavik.PV.Core.Map.Representation.Legend.Plot;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape {

    /// <summary>
    /// Holds one Result for its whole lifetime, so repeated MakeLegend calls write into the same
    /// object and merged errors accumulate.
    /// </summary>
    sealed class PlantedGrapeLegendMaker {
        readonly InputPlantedGrapeModule _module;

        /// <summary>
        /// Read through the module on every access, so the dispatch uses the theme current at the
        /// moment MakeLegend runs.
        /// </summary>
        Common.Map.Theme Theme { get { return _module.CurrentTheme.Theme; } }

        public PlantedGrapeLegendMakerResult Result { get; private set; }

        public PlantedGrapeLegendMaker(InputPlantedGrapeModule module) {
            _module = module;
            // Result starts with an empty BusinessResult and read-only aspect right; the builders
            // only ever raise the right to Creation, never lower it.
            Result = new PlantedGrapeLegendMakerResult();
            Result.BusinessResult = new BusinessResult();
            Result.AspectRightType = RightType.Read;
        }

        /// <summary>
        /// Runs at most one builder; for any other theme Result keeps its initial state, with Items
        /// and LegendHeader left unset.
        /// </summary>
        public void MakeLegend() {
            if (Theme == Common.Map.Theme.ParcelPlantedGrapeVariety) {
                MakeVarietyLegend();
                return;
            }

            if (Theme == Common.Map.Theme.ParcelPlantedGrapeRootstock) {
                MakeRootstockLegend();
                return;
            }

            if (Theme == Common.Map.Theme.ParcelPlantedGrapeClaim) {
                MakeClaimLegend();
                return;
            }

            if (Theme == Common.Map.Theme.ParcelPlantedGrapeNaming) {
                MakeNamingLegend();
                return;
            }

            if (Theme == Common.Map.Theme.ParcelPlantedGrapeGrassingKinds) {
                MakeGrassingKindLegend();
                return;
            }          
        }

        private void MakeNamingLegend() {
            BusinessResult result;

            // A set, so a naming shared by several items is requested once: three items with the
            // same NamingId and a map object yield one id. Items without a map object are left out
            // here and in Inputs below.
            var namingIds = new HashSet<Guid>(
                _module.CurrentItems.
                    Where(it => it.NamingId.HasValue && it.MapObjectId.IsNotEmpty()).
                    Select(it => it.NamingId.Value)
                );

            var namingDataProvider = _module.InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription);
            
            var filter = new LookupNamingFilter {
                IdsToLoad = namingIds,
                LoadingLevel = LoadingLevel.Id,
                DataKinds = DataKinds.Entities
            };

            // Keyed by Id for the maker's lookups; ToDictionary throws if the provider returns two
            // entities with the same Id.
            var namings = namingDataProvider.GetEntities(filter, out result).ToDictionary(r => r.Id);

            // On failure the errors are merged and Items, LegendHeader and the aspect right stay
            // as they were.
            if (!result.IsSuccess) {
                Result.BusinessResult.Merge(result);
                return;
            }

            // Inputs use the same map-object filter as the id set, so every input's naming id,
            // when present, was part of the request.
            Result.Items = new NamingPlantedGrapeLegendMaker {
                DefaultAspectId = GetDefaultAspectId(),
                Namings = namings,
                Inputs = _module.CurrentItems.Where(it => it.MapObjectId.IsNotEmpty())
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.Naming");
            
            // The claim and rootstock builders check creation right against the same function code
            // as this one.
            if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "201")) {
                Result.AspectRightType = RightType.Creation;
            }
        }

        /// <summary>
        /// Same sequence as the naming legend, keyed by claim id; the claim provider is resolved
        /// without a context description.
        /// </summary>
        private void MakeClaimLegend() {
            BusinessResult result;

            var claimIds = new HashSet<Guid>(
                _module.CurrentItems.
                    Where(it => it.ClaimId.HasValue && it.MapObjectId.IsNotEmpty()).
                    Select(it => it.ClaimId.Value)
                );

            var claimDataProvider = _module.InstanceFor<LookupClaimDataProvider>();
            
            var filter = new LookupClaimFilter {
                IdsToLoad = claimIds,
                LoadingLevel = LoadingLevel.Id,
                DataKinds = DataKinds.Entities
            };

            var claims = claimDataProvider.GetEntities(filter, out result).ToDictionary(r => r.Id);

            if (!result.IsSuccess) {
                Result.BusinessResult.Merge(result);
                return;
            }

            Result.Items = new ClaimPlantedGrapeLegendMaker () {
                DefaultAspectId = GetDefaultAspectId(),
                Claims = claims,
                Inputs = _module.CurrentItems.Where(it => it.MapObjectId.IsNotEmpty())
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.Claim");

            if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "201")) {
                Result.AspectRightType = RightType.Creation;
            }
        }

        /// <summary>
        /// Same sequence as the naming legend, keyed by rootstock id.
        /// </summary>
        private void MakeRootstockLegend() {
            BusinessResult result;

            var rootstockIds = new HashSet<Guid>(
                _module.CurrentItems.
                    Where(r => r.RootstockId.HasValue && r.MapObjectId.IsNotEmpty()).
                    Select(r => r.RootstockId.Value)
                );

            var rootstockDataProvider = _module.InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription);
            
            var filter = new LookupRootstockFilter {
                IdsToLoad = rootstockIds,
                LoadingLevel = LoadingLevel.Id,
                DataKinds = DataKinds.Entities
            };

            var rootstocks = rootstockDataProvider.GetEntities(filter, out result).ToDictionary(r => r.Id);

            if (!result.IsSuccess) {
                Result.BusinessResult.Merge(result);
                return;
            }

            Result.Items = new RootstockPlantedGrapeLegendMaker {
                DefaultAspectId = GetDefaultAspectId(),
                Rootstocks = rootstocks,
                Inputs = _module.CurrentItems.Where(it => it.MapObjectId.IsNotEmpty())
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.Rootstock");

            if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "201")) {
                Result.AspectRightType = RightType.Creation;
            }
        }

        private void MakeVarietyLegend() {
            // Variety ids come from the plot entities rather than from the input items, so the
            // plots are loaded first.
            var plotDataProvider = _module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description); 
            var filter = new LookupPlotFilter {
                IdsToLoad =new HashSet<Guid>(_module.CurrentItems.Select(p => p.PlotId)),
                LoadingLevel = LoadingLevel.Id
            };

            BusinessResult result;
            var plots = plotDataProvider.GetEntities(filter,out result);
            if (!result.IsSuccess) {
                Result.BusinessResult.Merge(result);
                return;
            }
            // Only plots that have both a variety and a map object contribute an id.
            var varietyIds = new HashSet<Guid>(
            plots
            .Where(p => p.VarietyId.IsNotEmpty() && p.MapObjectId.IsNotEmpty())
            .Select(p => p.VarietyId.Value));

            var varieties = new Dictionary<Guid, LookupVariety>();
            // With no ids the variety load is skipped and the empty dictionary is passed on;
            // result then still holds the successful plot load, so the check below passes.
            if (varietyIds.Any()) {
                var datavarietyProvider = _module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);
                var varietyFilter = new LookupVarietyFilter {
                    IdsToLoad = varietyIds,
                    LoadingLevel = LoadingLevel.Id,
                    DataKinds = DataKinds.Entities
                };

                varieties = datavarietyProvider.GetEntities(varietyFilter, out result).ToDictionary(variety => variety.Id);
            }

            // Checks the variety load's result, or the plot load's when the variety load was
            // skipped.
            if (!result.IsSuccess) {
                Result.BusinessResult.Merge(result);
                return;
            }
            Result.Items = new VarietyPlantedGrapeLegendMaker {
                DefaultAspectId = GetDefaultAspectId(),
                Varieties = varieties,
                Inputs = _module.CurrentItems.Where(it => it.MapObjectId.IsNotEmpty())
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.Variety");

            // Variety creation right is checked against its own function code, not the one used by
            // the naming, claim and rootstock legends.
            if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "92")) {
                Result.AspectRightType = RightType.Creation;
            }
        }
        
        private void MakeGrassingKindLegend() {
            BusinessResult result;

            // Grassing kinds are keyed by int rather than Guid, and this filter sets no DataKinds,
            // unlike the other lookups.
            var grassingKindIds = new HashSet<int>(
                _module.CurrentItems.
                    Where(pg => pg.GrassingKindId.HasValue && pg.MapObjectId.IsNotEmpty()).
                    Select(it => it.GrassingKindId.Value)
                );

            var grassingKindProvider = _module.InstanceFor<LookupGrassingKindDataProvider>();

            var filter = new LookupGrassingKindFilter {
                IdsToLoad = grassingKindIds,
                LoadingLevel = LoadingLevel.Id,
            };

            var grassingKinds = grassingKindProvider.GetEntities(filter, out result).ToDictionary(r => r.Id);

            if (!result.IsSuccess) {
                Result.BusinessResult.Merge(result);
                return;
            }

            Result.Items = new GrassingKindPlantedGrapeLegendMaker {
                DefaultAspectId = GetDefaultAspectId(),
                GrassingKinds = grassingKinds,
                Inputs = _module.CurrentItems.Where(it => it.MapObjectId.IsNotEmpty())
            }.GetItemLegends();
            Result.LegendHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.Grassing");
            
            if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "152")) {
                Result.AspectRightType = RightType.Creation;
            }
        }
        /// <summary>
        /// Asks the module's aspect provider for the default aspect of the current map sheet's
        /// theme variable; each builder calls it once when building its maker.
        /// </summary>
        private Guid GetDefaultAspectId() {
            return _module.AspectDataProvider.GetDefaultAspect(_module.MapCategorySheetView.MapSheetSettings.ThemeVariableId);
        }
    }
}
