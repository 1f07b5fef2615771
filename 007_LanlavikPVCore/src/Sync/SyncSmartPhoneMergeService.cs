/*
 * Overwrites selected fields of action, plot and planted-grape objects received from a phone sync
 * with values loaded from the database. For actions, it reads function rights to choose which
 * extra info levels to load. It then loads the stored actions in one call while the sync context
 * is switched to NoSync, and restores the previous loading mode afterwards. Field-level merges
 * then match objects by action Id, product factor Id or a composite harvest-movement key. Plots go
 * to SyncSmartPhonePlotMerger under the same NoSync switch. Null or empty input returns a fresh
 * result without loading anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Sync
{
    public static class SyncSmartPhoneMergeService
    {
        /// <summary>
        /// Loads stored versions of the given actions and merges three groups of values into them:
        /// harvest-movement characteristic values, the 303-right fields and the 183-right
        /// efficiency id. Errors from rights or loading are returned in the result, and the actions
        /// are then left untouched.
        /// </summary>
        public static Lanlavik.Data.BusinessResult MergeActionSpainOrSiex(List<Lanlavik.PV.Common.Action.Action> actions)
        {

            // The characteristic-value level is always requested; the right checks below only add
            // flags to it.
            Lanlavik.PV.Common.Action.ActionInfoLevels actionInfoLevels = Lanlavik.PV.Common.Action.ActionInfoLevels.HarvestMovementCharacteristicValues;            
            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            if (actions == null || actions.Count == 0)
            {
                return br;
            }

            Lanlavik.Rights.FunctionManager fm = Common.Right.ComputeRightDalService.GetFunctions(null, br, false);
            if (!br.IsSuccess)
            {
                return br;
            }

            // Each flag is true only when the function exists and its RightType is not NotSet.
            bool isSiex = fm.GetFunction("303") != null && fm.GetFunction("303").RightType != Rights.RightTypes.NotSet;
            bool isSpain = fm.GetFunction("183") != null && fm.GetFunction("183").RightType != Rights.RightTypes.NotSet;
            if (isSiex)
            {
                // These levels supply CuadernoAction and harvest FinalityIds, which MergeSiexInfos
                // and MergeHarvestSiexInfo read.
                actionInfoLevels = actionInfoLevels | Lanlavik.PV.Common.Action.ActionInfoLevels.CuadernoAction | Lanlavik.PV.Common.Action.ActionInfoLevels.FinalityIds;
            }
            if (isSpain)
            {
                // Loads the EfficiencyId that MergeSpainInfos copies.
                actionInfoLevels = actionInfoLevels | Lanlavik.PV.Common.Action.ActionInfoLevels.DescriptionEfficiencyId;
            }

            // Keeps actions with at least one non-null harvest movement under a non-null harvest
            // and support product factor. For example, an action whose harvests all have null
            // ActionSupportProdFacts is left out.
            var updatedActionsForCharacteristicValues = actions.Where(item => item.ActionHarvests != null && item.ActionHarvests.Where(ah => ah != null && ah.ActionSupportProdFacts != null).SelectMany(ah => ah.ActionSupportProdFacts).Where(aspf => aspf != null && aspf.HarvestMovements != null).SelectMany(aspf => aspf.HarvestMovements).Where(hm => hm != null)
                 .Any()).ToList();
            // With neither right and no harvest movements there is nothing to merge, so no load is
            // done.
            if (!isSiex && !isSpain && !updatedActionsForCharacteristicValues.Any())
            {
                return br;
            
            }

            // Saved so the mode can be put back once the load is done.
            Lanlavik.PV.Common.Sync.LoadingMode initialLoadingMode = Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = Lanlavik.PV.Common.Sync.LoadingMode.NoSync;


            HashSet<Guid> idsOfActionsToLoad;            
            // Either right needs every action loaded; otherwise only actions with harvest
            // movements are loaded. The HashSet drops duplicate Ids.
            bool mustLoadFromAllActions = isSiex || isSpain;

            if (mustLoadFromAllActions)
                idsOfActionsToLoad = new HashSet<Guid>(actions.Select(item => item.Id));
            else
                idsOfActionsToLoad = new HashSet<Guid>(updatedActionsForCharacteristicValues.Select(item => item.Id));

            Lanlavik.PV.Common.Action.ActionCollection actionsWithSiexProgData = new Core.Action.ActionDalService().
                LoadActionsWithDependencies(idsOfActionsToLoad.ToList(),
                                         Lanlavik.PV.Common.LoadingLevel.NullableProperties,
                                             actionInfoLevels,                                             
                                             new Lanlavik.PV.Common.Action.ActionFilter { FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.WasteManagementInfo, UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.None },
                                             null,
                                             br);

            // on ne laisse pas le NoSync sur la connexion
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = initialLoadingMode;

            if (!br.IsSuccess)
            {
                return br;
            }

            // Only loaded actions whose Id belongs to the movement-bearing input actions are
            // passed as the source.
            MergeCharacteristicValues(updatedActionsForCharacteristicValues, actionsWithSiexProgData.Where(item => updatedActionsForCharacteristicValues.Select(a => a.Id).Contains(item.Id)));
            if (isSiex)
            {
                MergeSiexInfos(actions, actionsWithSiexProgData);
            }
            if (isSpain)
            {
                MergeSpainInfos(actions, actionsWithSiexProgData);
            }
            return br;
        }


        /// <summary>
        /// Loads the diag-phyto description level for all given actions and copies their exclusion
        /// fields onto the input actions.
        /// </summary>
        public static Lanlavik.Data.BusinessResult MergeAction(List<Lanlavik.PV.Common.Action.Action> actions)
        {

            Lanlavik.PV.Common.Action.ActionInfoLevels actionInfoLevels = Lanlavik.PV.Common.Action.ActionInfoLevels.DescriptionDiagPhyto;
            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            if (actions == null || actions.Count == 0)
            {
                return br;
            }

          

            if (!br.IsSuccess)
            {
                return br;
            }

            Lanlavik.PV.Common.Sync.LoadingMode initialLoadingMode = Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = Lanlavik.PV.Common.Sync.LoadingMode.NoSync;


            HashSet<Guid> idsOfActionsToLoad = new HashSet<Guid>(actions.Select(item => item.Id));          

            Lanlavik.PV.Common.Action.ActionCollection actionsDiagPhytoExcludedData = new Core.Action.ActionDalService().
                LoadActionsWithDependencies(idsOfActionsToLoad.ToList(),
                                         Lanlavik.PV.Common.LoadingLevel.NullableProperties,
                                             actionInfoLevels,
                                             new Lanlavik.PV.Common.Action.ActionFilter { FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.WasteManagementInfo, UnitConversionMode = Lanlavik.PV.Common.List.Unit.UnitConversionMode.None },
                                             null,
                                             br);

            // on ne laisse pas le NoSync sur la connexion
            Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = initialLoadingMode;

            if (!br.IsSuccess)
            {
                return br;
            }

            MergeDiagPhytoExcludedInfos(actions, actionsDiagPhytoExcludedData);     

            return br;
        }



        /// <summary>
        /// For each loaded action, the first input action with the same Id takes its EfficiencyId.
        /// Input actions with no loaded match keep their value.
        /// </summary>
        private static void MergeSpainInfos(List<Lanlavik.PV.Common.Action.Action> dest, Lanlavik.PV.Common.Action.ActionCollection src)
        {
            if (dest.Count == 0 || src.Count == 0)
            {
                return;
            }

            foreach (Lanlavik.PV.Common.Action.Action pcAction in src)
            {

                var actionToUpdate = dest.FirstOrDefault(item => item.Id.Equals(pcAction.Id));

                if (actionToUpdate != null)
                {
                    actionToUpdate.ActionDescription.EfficiencyId = pcAction.ActionDescription.EfficiencyId;
                }
            }
        }
        /// <summary>
        /// Copies the exclusion flag, user id and date as a group, so the three fields always come
        /// from the same loaded action.
        /// </summary>
        private static void MergeDiagPhytoExcludedInfos(List<Lanlavik.PV.Common.Action.Action> dest, Lanlavik.PV.Common.Action.ActionCollection src)
        {
            if (dest.Count == 0 || src.Count == 0)
            {
                return;
            }

            foreach (Lanlavik.PV.Common.Action.Action pcAction in src)
            {

                var actionToUpdate = dest.FirstOrDefault(item => item.Id.Equals(pcAction.Id));
                if (actionToUpdate != null)
                {
                    actionToUpdate.ActionDescription.IsDiagPhytoExcluded = pcAction.ActionDescription.IsDiagPhytoExcluded;
                    actionToUpdate.ActionDescription.DiagPhytoExcludedUserId = pcAction.ActionDescription.DiagPhytoExcludedUserId;
                    actionToUpdate.ActionDescription.DiagPhytoExcludedDate = pcAction.ActionDescription.DiagPhytoExcludedDate;
                }

            }
        }

        /// <summary>
        /// Replaces CuadernoAction with the result of Clone on the loaded one. It then copies
        /// supply fields onto supplies matched by ProdFactId and merges harvest finalities.
        /// Supplies present on only one side are ignored.
        /// </summary>
        private static void MergeSiexInfos(IEnumerable<Lanlavik.PV.Common.Action.Action> dest, IEnumerable<Lanlavik.PV.Common.Action.Action> src)
        {
            if (!dest.Any() || !src.Any())
            {
                return;
            }


            foreach (Lanlavik.PV.Common.Action.Action pcAction in src)
            {
                var actionToUpdate = dest.FirstOrDefault(item => item.Id.Equals(pcAction.Id));
                if (actionToUpdate != null)
                {

                    actionToUpdate.CuadernoAction = pcAction.CuadernoAction.Clone();                    


                    foreach (var pcActionSupply in pcAction.ActionSupplies)
                    {
                        // The first input supply with the same ProdFactId is updated; any later
                        // duplicates are not.
                        var actionSupplyToUpdate = actionToUpdate.ActionSupplies.FirstOrDefault(item => item.ProdFactId.Equals(pcActionSupply.ProdFactId));
                        if (actionSupplyToUpdate != null)
                        {
                            actionSupplyToUpdate.FertilizerApplicationMethodId = pcActionSupply.FertilizerApplicationMethodId;
                            actionSupplyToUpdate.R10Waste = pcActionSupply.R10Waste;
                            actionSupplyToUpdate.SludgeApplication = pcActionSupply.SludgeApplication;
                            actionSupplyToUpdate.ProducerId = pcActionSupply.ProducerId;
                            actionSupplyToUpdate.TreatmentOriginId = pcActionSupply.TreatmentOriginId;
                            actionSupplyToUpdate.TreatmentDate = pcActionSupply.TreatmentDate;
                            actionSupplyToUpdate.EffluentTreatmentId = pcActionSupply.EffluentTreatmentId;
                        }
                    }

                    MergeHarvestSiexInfo(actionToUpdate, pcAction);
                }
            }
        }
        /// <summary>
        /// Tolerates a null loaded action and null harvest lists on either side. Harvests are
        /// matched by ProdFactId.
        /// </summary>
        public static void MergeHarvestSiexInfo(Lanlavik.PV.Common.Action.Action spAction, Lanlavik.PV.Common.Action.Action pcAction)
        {
            if (pcAction?.ActionHarvests != null)
            {
                foreach (var pcActionHarvest in pcAction.ActionHarvests)
                {
                    var actionHarvestToUpdate = spAction.ActionHarvests?.FirstOrDefault(item => item.ProdFactId.Equals(pcActionHarvest.ProdFactId));
                    if (actionHarvestToUpdate != null)
                    {
                        // A new list is built only when the loaded finalities are non-empty. For
                        // example, a loaded harvest with zero FinalityIds leaves the phone's list
                        // in place.
                        if (pcActionHarvest.FinalityIds?.Count > 0)
                        {
                            actionHarvestToUpdate.FinalityIds = new List<short>(pcActionHarvest.FinalityIds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets each input harvest movement's CharacteristicValues from the loaded movement with
        /// the same key. Movements without a match keep their own values.
        /// </summary>
        private static void MergeCharacteristicValues(IEnumerable<Lanlavik.PV.Common.Action.Action> dest, IEnumerable<Lanlavik.PV.Common.Action.Action> src)
        {
            if (!dest.Any() || !src.Any())
            {
                return;
            }

            // for huge amount of data, comparing collections with foreach/any is too long, so we build dictionary and use TryGetValue
            Dictionary<Tuple<Guid, Guid, Guid, Guid>, Lanlavik.PV.Common.Action.HarvestMovement> hmSrc = src.Where(a => a.ActionHarvests != null)
                .SelectMany(a => a.ActionHarvests).Where(ah => ah.ActionSupportProdFacts != null).SelectMany(ah => ah.ActionSupportProdFacts).Where(aspf => aspf.HarvestMovements != null).SelectMany(aspf => aspf.HarvestMovements).ToDictionary(hm => new Tuple<Guid, Guid, Guid, Guid>(hm.ActionId, hm.HarvestId, hm.SupportId, hm.Id), hm => hm);
                
            // The input side is walked with the same null filters as the source, so it yields
            // exactly the movements that can be keyed.
            foreach(var harvMovDest in dest.Where(a => a.ActionHarvests != null)
                    .SelectMany(a => a.ActionHarvests).Where(ah => ah.ActionSupportProdFacts != null).SelectMany(ah => ah.ActionSupportProdFacts).Where(aspf => aspf.HarvestMovements != null).SelectMany(aspf => aspf.HarvestMovements))
            {
                if (hmSrc.TryGetValue(new Tuple<Guid, Guid, Guid, Guid>(harvMovDest.ActionId, harvMovDest.HarvestId, harvMovDest.SupportId, harvMovDest.Id), out var harvMovementSrcFound))
                {
                    harvMovDest.CharacteristicValues = harvMovementSrcFound.CharacteristicValues;
                }               
            }
        }

        /// <summary>
        /// Value starts as an empty list, so the caller gets an empty list on null or empty input
        /// and also when the merger fails. Merged plots are added only on success, and
        /// unitConversions is passed straight to the merger.
        /// </summary>
        public static Lanlavik.Data.BusinessResult<List<Lanlavik.PV.Common.Parcels.Plot.Plot>> MergePlot(List<Lanlavik.PV.Common.Parcels.Plot.Plot> plots, Dictionary<Guid, decimal> unitConversions)
        {
            Lanlavik.Data.BusinessResult<List<Lanlavik.PV.Common.Parcels.Plot.Plot>> br = new Lanlavik.Data.BusinessResult<List<Common.Parcels.Plot.Plot>>() {  Value = new List<Common.Parcels.Plot.Plot>() };
            if (plots != null && plots.Count > 0)
            {
                Lanlavik.PV.Common.Sync.LoadingMode initialLoadingMode = Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode;
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = Lanlavik.PV.Common.Sync.LoadingMode.NoSync;

                SyncSmartPhonePlotMerger plotMerger = new SyncSmartPhonePlotMerger(plots, unitConversions);                                                                                       
                plotMerger.Execute();
                // The merger's errors are merged into br before the success check.
                br.Merge(plotMerger.Br);
                if (br.IsSuccess)
                {
                    br.Value.AddRange(plotMerger.ResultPlots);
                }
                // The loading mode is put back whether or not the merge succeeded.
                Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = initialLoadingMode;
            }

            return br;
        }


        /// <summary>
        /// Reloads the stored planted grapes for the given Ids, with RespectThreshold off, and
        /// copies them onto the app objects. Each app object keeps its own Surface.
        /// </summary>
        public static Lanlavik.Data.BusinessResult MergePlantedGrape(List<Lanlavik.PV.Common.Parcels.Plot.PlantedGrape> dst)
        {          

            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            if (dst == null || dst.Count == 0)
            {
                return br;
            }

            Common.Parcels.Plot.PlantedGrapeFilter plantedGrapeFilter = new Common.Parcels.Plot.PlantedGrapeFilter { Ids = new HashSet<Guid>(dst.Select(item => item.Id)), RespectThreshold = false };
            List<Common.Parcels.Plot.PlantedGrape> src = new List<Common.Parcels.Plot.PlantedGrape>();
            Parcels.Plot.PlantedGrapeDalService plantedGrapeDalService = new Parcels.Plot.PlantedGrapeDalService() { Br = br };
            plantedGrapeDalService.LoadNoSync(plantedGrapeFilter, src);
            if (!br.IsSuccess)
            {
                return br;
            }

            // Objects in dst with no stored row are left unchanged.
            var dic = src.ToDictionary(item => item.Id);

            foreach (var plantedGrapeFromApp in dst)
            {
                if (dic.TryGetValue(plantedGrapeFromApp.Id, out var plantedGrapeInDb))
                {
                    // Surface is written onto the loaded object before CopyTo, so the Surface
                    // carried back into the app object is the app's own value.
                    plantedGrapeInDb.Surface = plantedGrapeFromApp.Surface;

                    plantedGrapeInDb.CopyTo(plantedGrapeFromApp);
                }
            }
            return br;
        }
    }
}
