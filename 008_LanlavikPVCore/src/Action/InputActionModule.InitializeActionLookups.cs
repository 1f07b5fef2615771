/*
 * Collects, in one pass over the given actions, the ids each lookup list needs (operations,
 * motivations, burying modes and delays, plots, growth and phenological stages, equipment, thirds,
 * supplies, targets, batch numbers, harvests, finalities, good practices, producers and more),
 * then turns each non-empty id set into a lookup filter. For several kinds only the ids missing
 * from the matching cache are requested, while source and unit lists are requested whatever the
 * input, and efficiencies are loaded whole when their cache is not valid. Every filter goes to the
 * same LoadingListManager, whose LoadEntities runs once at the end, and a result with violations
 * is passed to ThrowBusinessResult.
 */
#nullable enable
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule
    {
        #region function
        /// <summary>
        /// Initializes all action lookups data context based on lookup filters depends on actions
        /// </summary>
        /// <param name="actions">param needed to know all ids that must be in lookups datacount</param>
        /// <param name="businessResult">Instance of a business result</param>
        public void InitializeActionLookups(IReadOnlyCollection<Lanlavik.PV.Common.Action.Action>? actions, BusinessResult businessResult)
        {
            // Each set stays null until some action contributes to its category; the second half
            // of the method tests them with IsNotNullOrEmpty or explicit null and Any checks, so a
            // category no action uses never produces a filter, and a null actions argument leaves
            // every set null.
            HashSet<System.Guid>? motivationIdsSet = null;
            HashSet<System.Guid>? operationIdsSet = null;
            HashSet<System.Guid>? burryingModeIdsSet = null;
            HashSet<System.Guid>? burryingDelayIdsSet = null;
            HashSet<System.Guid>? plotIdsSet = null;
            HashSet<Guid>? growthStageIdsSet = null;
            HashSet<System.Guid>? thirdEquipmentIdsSet = null;
            HashSet<System.Guid>? thirdIdsSet = null;
            HashSet<System.Guid>? prodFactSupplyIdsSet = null;
            HashSet<EntityKey>? supplyTargetIdsSet = null;
            HashSet<System.Guid>? supplyBatchNumberIdsSet = null;
            HashSet<System.Guid>? prodFactHarvestSet = null;
            // Finality, fertilizer method, phenological stage, treatment origin and effluent ids
            // are short keys, while efficiency ids are int; the filters built from them take these
            // same key types.
            HashSet<short>? finalitySet = null;
            HashSet<int>? efficiencysId = null;
            HashSet<Guid>? agronomistSet = null;
            // Good practice ids are gathered in a List, not a set, so duplicates across actions
            // accumulate here and are removed only by ToHashSet when the filter is built.
            List<short>? goodpracticeIds = null;
            HashSet<short>? fertilizerApplicationMethodIds = null;
            HashSet<short>? phenologicalStageIds = null;
            HashSet<short>? treatmentOriginIds = null;
            HashSet<short>? effluentIds = null;

            // When the right on function "183" is of type None, efficiency ids are neither
            // collected in the loop nor used to trigger the efficiency load later; the flag is
            // computed once so every action sees the same answer.
            bool isEfficUnavailable = FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, "183");

            // Producer ids come from action supplies and are later checked against the external
            // third cache before anything is requested.
            HashSet<Guid>? productionCompaniesId = null;

            // One manager receives every filter below and is loaded once at the end, so all
            // lookups share a single LoadEntities call and a single business result.
            LoadingListManager loadingListManager = new LoadingListManager(this);

            if (actions != null)
            {
                // Each action adds to the shared sets; order does not matter because sets ignore
                // repeats, except for the good practice list, which keeps them.
                foreach (Common.Action.Action action in actions)
                {
                    if (action.ActionDescription != null)
                    {
                        // These four sets are created for any action with a description, even when
                        // none of its ids qualify, so they may be empty rather than null; the
                        // IsNotNullOrEmpty checks later cover both cases.
                        motivationIdsSet ??= new HashSet<System.Guid>();
                        operationIdsSet ??= new HashSet<System.Guid>();
                        burryingModeIdsSet ??= new HashSet<System.Guid>();
                        burryingDelayIdsSet ??= new HashSet<System.Guid>();

                        if (!GuidHelper.IsNullOrEmpty(action.ActionDescription.MotivationId))
                        {
                            // Null and empty motivation ids are skipped, so an action without a
                            // motivation adds nothing here.
                            motivationIdsSet.Add(action.ActionDescription.MotivationId!.Value);
                        }

                        if (!operationIdsSet.Contains(action.ActionDescription.OperationId))
                        {
                            // The operation id is added without an empty check, unlike motivation
                            // or burying ids, so every described action puts its operation id in
                            // the set.
                            operationIdsSet.Add(action.ActionDescription.OperationId);
                        }

                        if (!GuidHelper.IsNullOrEmpty(action.ActionDescription.BurryingModeId))
                        {
                            burryingModeIdsSet.Add(action.ActionDescription.BurryingModeId!.Value);
                        }

                        if (!GuidHelper.IsNullOrEmpty(action.ActionDescription.BurryingDelayId))
                        {
                            burryingDelayIdsSet.Add(action.ActionDescription.BurryingDelayId!.Value);
                        }
                        // Efficiency ids are gathered only when the efficiency function is
                        // available; otherwise the set stays null and the efficiency load below is
                        // skipped.
                        if (!isEfficUnavailable)
                        {
                            efficiencysId ??= [];
                            if(action.ActionDescription.EfficiencyId != null)
                            {
                                if(!efficiencysId.Contains(action.ActionDescription.EfficiencyId!.Value))
                                {
                                    efficiencysId.Add(action.ActionDescription.EfficiencyId!.Value);
                                }
                            }
                        }
                        // Agronomist ids are gathered only when the agronomist right is not None,
                        // and the set is created only for described actions, which the farm group
                        // lookup for service providers later relies on.
                        if(AgronomistRightType != RightType.None)
                        {
                            agronomistSet ??= [];
                            if (action.ActionDescription.AgronomistThirdId != null)
                            {
                                if(!agronomistSet.Contains(action.ActionDescription.AgronomistThirdId!.Value))
                                {
                                    agronomistSet.Add(action.ActionDescription.AgronomistThirdId!.Value);
                                }
                            }
                        }
                    }
                    // Every plot id of the action is kept, while growth stage and phenological
                    // stage ids are kept only when present; the phenological set is created at its
                    // first value, so plots without stages leave it null.
                    if (action.ActionPlots != null)
                    {
                        plotIdsSet ??= new HashSet<System.Guid>();
                        growthStageIdsSet ??= new HashSet<Guid>();

                        foreach (ActionPlot plot in action.ActionPlots)
                        {
                            plotIdsSet.Add(plot.PlotId);
                            if (plot.GrowthStageId != null)
                            {
                                growthStageIdsSet.Add(plot.GrowthStageId.Value);
                            }
                            if(plot.PhenologicalStageId.HasValue)
                            {
                                phenologicalStageIds ??= new HashSet<short>();
                                phenologicalStageIds.Add(plot.PhenologicalStageId.Value);
                            }
                        }
                    }

                    // Initial plot ids from the description join the same plot set, so plots named
                    // only there are loaded, together with their surface kinds, like the action's
                    // own plots.
                    if (action.ActionDescription != null && action.ActionDescription.InitialPlotsIds != null)
                    {
                        plotIdsSet ??= new HashSet<System.Guid>();

                        foreach (System.Guid plotId in action.ActionDescription.InitialPlotsIds)
                        {
                            if (!plotIdsSet.Contains(plotId))
                            {
                                plotIdsSet.Add(plotId);
                            }
                        }
                    }

                    // Null equipment entries and entries with an empty ProdFactId are skipped; the
                    // set itself is still created, so an action whose equipments are all skipped
                    // leaves it empty.
                    if (action.ActionEquipments != null)
                    {
                        thirdEquipmentIdsSet ??= new HashSet<System.Guid>();
                        foreach (ActionEquipment thirdEquipment in action.ActionEquipments)
                        {
                            if (thirdEquipment != null && thirdEquipment.ProdFactId != System.Guid.Empty)
                            {
                                thirdEquipmentIdsSet.Add(thirdEquipment.ProdFactId);
                            }
                        }
                    }

                    // Thirds follow the same rule as equipment: null entries and empty ProdFactId
                    // values add nothing.
                    if (action.ActionThirds != null)
                    {
                        thirdIdsSet ??= new HashSet<System.Guid>();
                        foreach (ActionThird thirdEquipment in action.ActionThirds)
                        {
                            if (thirdEquipment != null && thirdEquipment.ProdFactId != System.Guid.Empty)
                            {
                                thirdIdsSet.Add(thirdEquipment.ProdFactId);
                            }
                        }
                    }

                    // A supply feeds up to seven lookups: supply, target, batch numbers,
                    // fertilizer application method, producer, treatment origin and effluent
                    // treatment. The first three sets are created as soon as an action has
                    // supplies; the others only when a supply carries a value.
                    if (action.ActionSupplies != null)
                    {
                        prodFactSupplyIdsSet ??= new HashSet<System.Guid>();

                        supplyTargetIdsSet ??= new HashSet<EntityKey>();
                        supplyBatchNumberIdsSet ??= new HashSet<System.Guid>();

                        foreach (ActionSupply actionSupply in action.ActionSupplies)
                        {
                            if(actionSupply != null)
                            {
                                if (!GuidHelper.IsNullOrEmpty(actionSupply.ProdFactId))
                                {
                                    prodFactSupplyIdsSet.Add(actionSupply.ProdFactId);
                                }

                                // Target ids are EntityKey values rather than Guids, so they go
                                // into their own set type and are passed to the target filter
                                // unchanged.
                                if (actionSupply.ActionSupplyTargetId != null)
                                {
                                    supplyTargetIdsSet.Add(actionSupply.ActionSupplyTargetId);
                                }

                                if (actionSupply.ActionSupplyBatchNumberIds != null)
                                {
                                    // Every batch number id of the supply is added; duplicates
                                    // across supplies or actions collapse in the set.
                                    foreach (System.Guid supplyBatchNumberId in actionSupply.ActionSupplyBatchNumberIds)
                                    {
                                        supplyBatchNumberIdsSet.Add(supplyBatchNumberId);
                                    }
                                }

                                if (actionSupply.FertilizerApplicationMethodId.HasValue)
                                {
                                    fertilizerApplicationMethodIds ??= new HashSet<short>();
                                    fertilizerApplicationMethodIds.Add(actionSupply.FertilizerApplicationMethodId.Value);
                                }
                                // Null and empty producer ids are skipped; a producer id is what
                                // later triggers the external third lookup for producer companies.
                                if (!GuidHelper.IsNullOrEmpty(actionSupply.ProducerId))
                                {
                                    productionCompaniesId ??= new HashSet<Guid>();
                                    productionCompaniesId.Add(actionSupply.ProducerId!.Value);
                                }
                                if (actionSupply.TreatmentOriginId.HasValue)
                                {
                                    treatmentOriginIds ??= new HashSet<short>();
                                    treatmentOriginIds.Add(actionSupply.TreatmentOriginId.Value);
                                }
                                if (actionSupply.EffluentTreatmentId.HasValue)
                                {
                                    effluentIds ??= new HashSet<short>();
                                    effluentIds.Add(actionSupply.EffluentTreatmentId.Value);
                                }
                            }
                        }
                    }

                    if (action.ActionHarvests != null)
                    {
                        prodFactHarvestSet ??= new HashSet<System.Guid>();
                        finalitySet ??= new HashSet<short>();

                        foreach (ActionHarvest harvest in action.ActionHarvests)
                        {
                            // Null harvest entries are skipped with continue, so neither their
                            // ProdFactId nor their finalities are read.
                            if (harvest == null)
                            {
                                continue;
                            }

                            if (!GuidHelper.IsNullOrEmpty(harvest.ProdFactId))
                            {
                                prodFactHarvestSet.Add(harvest.ProdFactId);
                            }
                            
                            // All finality ids of all harvests are merged into one set, giving one
                            // finality filter for the whole collection.
                            if(harvest.FinalityIds != null)
                            {
                                foreach(short finalityId in harvest.FinalityIds)
                                {
                                    finalitySet.Add(finalityId);
                                }
                            }
                        }
                    }
                    if (action.CuadernoAction != null)
                    {
                        // The list is created for any action with a Cuaderno part, even without
                        // good practices; an empty list is then skipped by the Any check below.
                        // Example: two actions with ids [1, 2] and [2, 3] give the list [1, 2, 2,
                        // 3], which becomes {1, 2, 3} in the filter.
                        goodpracticeIds ??= [];
                        if(action.CuadernoAction.GoodPracticeIds != null && action.CuadernoAction.GoodPracticeIds.Any())
                        {
                            goodpracticeIds.AddRange(action.CuadernoAction.GoodPracticeIds);
                        }
                    }
                }
            }

            // Operations are requested for every collected id with no cache check, with rights
            // applied and composition, generic and third information included.
            if (operationIdsSet.IsNotNullOrEmpty())
            {
                LookupOperationFilter lookupOperationFilter = new LookupOperationFilter
                {
                    IdsToLoad = operationIdsSet!,
                    DataKinds = DataKinds.Self,
                    LoadingLevel = LoadingLevel.Level3,
                    OperationInfoLevels = OperationInfoLevels.Composition | OperationInfoLevels.Generic | OperationInfoLevels.Third,
                    ApplyRights = true
                };
                loadingListManager.GetEntities(lookupOperationFilter);
            }

            if (burryingModeIdsSet.IsNotNullOrEmpty())
            {
                // Only burying mode ids that GetEntity cannot find are requested. Example: ids {A,
                // B} with A already cached give a filter for {B}; if both are cached no filter is
                // queued.
                HashSet<System.Guid> burryingModeIdsNotInCache = new HashSet<System.Guid>(burryingModeIdsSet!.Where(id => LookupBurryingModeDataProviderContextDescription.GetEntity(id) == null));

                if (burryingModeIdsNotInCache.Count > 0)
                {
                    LookupBurryingModeFilter lookupBurryingModeFilter = new LookupBurryingModeFilter
                    {
                        IdsToLoad = burryingModeIdsNotInCache,
                        LoadingLevel = LoadingLevel.Level3,
                        DataKinds = DataKinds.Self
                    };
                    loadingListManager.GetEntities(lookupBurryingModeFilter);
                }
            }

            if (burryingDelayIdsSet.IsNotNullOrEmpty())
            {
                // Burying delays use the same cache test as burying modes: ids whose GetEntity
                // returns null are the only ones requested.
                HashSet<System.Guid> burryingDelayIdsNotInCache = new HashSet<System.Guid>(burryingDelayIdsSet!.Where(id => LookupBurryingDelayDataProviderContextDescription.GetEntity(id) == null));

                if (burryingDelayIdsNotInCache.Count > 0)
                {
                    LookupBurryingDelayFilter lookupBurryingDelayFilter = new LookupBurryingDelayFilter
                    {
                        IdsToLoad = burryingDelayIdsNotInCache,
                        LoadingLevel = LoadingLevel.Level3,
                        DataKinds = DataKinds.Self
                    };
                    loadingListManager.GetEntities(lookupBurryingDelayFilter);
                }
            }

            if (motivationIdsSet.IsNotNullOrEmpty())
            {
                // Motivations also filter out cached ids, and their filter applies rights like the
                // operation filter.
                HashSet<System.Guid> motivationIdsNotInCache = new HashSet<System.Guid>(motivationIdsSet!.Where(id => LookupMotivationDataProviderContextDescription.GetEntity(id) == null));

                if (motivationIdsNotInCache.Count > 0)
                {
                    LookupMotivationFilter lookupMotivationFilter = new LookupMotivationFilter
                    {
                        DataKinds = DataKinds.Self,
                        IdsToLoad = motivationIdsNotInCache,
                        LoadingLevel = LoadingLevel.Level3,
                        ApplyRights = true
                    };
                    loadingListManager.GetEntities(lookupMotivationFilter);
                }
            }

            // The efficiency filter has no ids: once any action has an efficiency id and the
            // function is available, the whole list is loaded with all dependencies, and only when
            // the efficiency cache state is not Valid.
            if (efficiencysId.IsNotNullOrEmpty() && !isEfficUnavailable
                && LookupEfficiencyDataProviderDescription.GetCacheState() != CacheState.Valid)
            {
                loadingListManager.GetEntities(new LookupEfficiencyFilter { LoadingLevel = LoadingLevel.AllDependencies });
            }
            // All agronomist ids go into one service provider filter at full dependency level; a
            // filter is built only when the right is not None and at least one id was found.
            if(agronomistSet.IsNotNullOrEmpty() && AgronomistRightType != RightType.None)
            {
                LookupServiceProviderFilter lookupServiceProviderFilter = new LookupServiceProviderFilter();
                lookupServiceProviderFilter.IdsToLoad = agronomistSet;
                // The farm group of the first described action is used for every agronomist id. This block
                // is reached only after actions were iterated, so actions is not null here.
                lookupServiceProviderFilter.FarmGroupId = actions!.First(a => a.ActionDescription != null).ActionDescription!.FarmGroupId;
                lookupServiceProviderFilter.LoadingLevel = LoadingLevel.AllDependencies;

                loadingListManager.GetEntities(lookupServiceProviderFilter);
            }
            // The source list is requested on every call, with a default filter, whether or not
            // actions were given.
            loadingListManager.GetEntities(new LookupSourceFilter());

            // The plot filter receives a copy of the plot set, limited to the default filter's
            // harvest year, with locations included and RespectThreshold turned off.
            if (plotIdsSet.IsNotNullOrEmpty())
            {
                LookupPlotFilter lookupPlotFilter = new LookupPlotFilter
                {
                    IdsToLoad = new HashSet<System.Guid>(plotIdsSet!),
                    LoadingLevel = LoadingLevel.Level3,
                    PlotInfoLevels = PlotInfoLevels.Locations,
                    HarvestYearIds = [DefaultFilter.HarvestYearId],
                    RespectThreshold = false
                };

                loadingListManager.GetEntities(lookupPlotFilter);
            }

            if (growthStageIdsSet.IsNotNullOrEmpty())
            {
                // GetEntitiesInCache reports through its out argument the growth stage ids absent
                // from the cache, and only those are loaded.
                InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).GetEntitiesInCache(growthStageIdsSet!, out var growthStageIdsNotInCache);
                if (growthStageIdsNotInCache.Count != 0)
                {
                    LookupGrowthStageFilter lookupGrowthStageFilter = new LookupGrowthStageFilter
                    {
                        IdsToLoad = new HashSet<Guid>(growthStageIdsNotInCache),
                        DataKinds = DataKinds.Self,
                        LoadingLevel = LoadingLevel.Level3
                    };
                    loadingListManager.GetEntities(lookupGrowthStageFilter);
                }
            }

            // Surface kinds are requested only for plots that the surface kind provider does not
            // yet contain, using the same plot set as the plot lookup, including initial plot ids.
            if (plotIdsSet != null && plotIdsSet.Count > 0)
            {
                HashSet<Guid> plotIdsWithLookupSurfaceKindDataProvider = new HashSet<Guid>(plotIdsSet!.Where(id => !LookupPlotSurfaceKindDataProviderContextDescription.ContainsPlotId(id)));

                if (plotIdsWithLookupSurfaceKindDataProvider.Count > 0)
                {
                    LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter = new LookupPlotSurfaceKindFilter
                    {
                        PlotIds = plotIdsWithLookupSurfaceKindDataProvider
                    };
                    // The filter is passed with PlotSettings to
                    // InitSurfaceKindFilterManagedProperty before it is handed to the manager, so
                    // the manager receives the filter in the state that call leaves it.
                    Parcels.Plot.PlotRule.InitSurfaceKindFilterManagedProperty(lookupPlotSurfaceKindFilter, PlotSettings);
                    loadingListManager.GetEntities(lookupPlotSurfaceKindFilter);
                }
            }

            if (thirdEquipmentIdsSet.IsNotNullOrEmpty())
            {
                // Equipment follows the cache pattern: only ids reported missing from the
                // equipment cache are requested.
                LookupEquipmentDataProviderDescription.GetEntitiesInCache(thirdEquipmentIdsSet!, out var equipmentIdsNotInCache);

                if (equipmentIdsNotInCache.Count != 0)
                {
                    LookupEquipmentFilter lookupEquipmentFilter = new LookupEquipmentFilter
                    {
                        IdsToLoad = new HashSet<System.Guid>(equipmentIdsNotInCache),
                        LoadingLevel = LoadingLevel.Level3,
                    };

                    loadingListManager.GetEntities(lookupEquipmentFilter);
                }
            }

            if (thirdIdsSet.IsNotNullOrEmpty())
            {
                // Thirds are also checked against the cache first; missing ones are loaded as
                // service providers, customers or transporters, with FarmerMode off.
                LookupThirdDataProviderDescription.GetEntitiesInCache(thirdIdsSet!, out var thirdDataIdsNotInCache);

                if (thirdDataIdsNotInCache.Count != 0)
                {
                    LookupThirdFilter lookupThirdFilter = new LookupThirdFilter
                    {
                        IdsToLoad = new HashSet<System.Guid>(thirdDataIdsNotInCache),
                        LoadingLevel = LoadingLevel.Level3,
                        FarmerMode = false,
                        ThirdCategories = ThirdCategories.ServiceProvider | ThirdCategories.Customer | ThirdCategories.Transporter,
                    };

                    loadingListManager.GetEntities(lookupThirdFilter);
                }
            }

            if (prodFactHarvestSet.IsNotNullOrEmpty())
            {
                // Harvests and finalities below are requested for all collected ids, with no cache
                // check.
                LookupHarvestFilter lookupHarvestFilter = new LookupHarvestFilter
                {
                    IdsToLoad = new HashSet<System.Guid>(prodFactHarvestSet!),
                    LoadingLevel = LoadingLevel.Level3,
                };

                loadingListManager.GetEntities(lookupHarvestFilter);
            }

            if (finalitySet.IsNotNullOrEmpty())
            {
                LookupHarvestFinalityFilter lookupHarvestFinalityFilter = new LookupHarvestFinalityFilter
                {
                    LoadingLevel = LoadingLevel.Level3,
                    IdsToLoad = finalitySet!
                };

                loadingListManager.GetEntities(lookupHarvestFinalityFilter);
            }

            if (prodFactSupplyIdsSet.IsNotNullOrEmpty())
            {
                // Supplies are loaded as production inputs for the default harvest year, with text
                // added to water supplies; farm ids, stock display and action status are set
                // afterwards.
                LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter
                {
                    IdsToLoad = prodFactSupplyIdsSet!,
                    LoadingLevel = LoadingLevel.Level3,
                    DataKinds = DataKinds.Self,
                    MustAddTextToWaterSupplies = true,
                    SupplyCategories = Common.Supply.SupplyCategories.ProductionInput,
                    CurrentHarvestYearId = DefaultFilter.HarvestYearId
                };
                // Farm ids come from the first action's plots, distinct; if that action has no
                // plot list, they come from the current item's plots instead. The supply set is
                // non-empty only when actions was iterated, so First has an element here.
                if(actions!.First().ActionPlots != null)
                {
                    lookupSupplyFilter.FarmIds = actions!.First().ActionPlots!.Select(plot => plot.FarmId).Distinct().ToList();
                }
                else
                {
                    lookupSupplyFilter.FarmIds = CurrentItems.CurrentItem.ActionPlots.Select(plot => plot.FarmId).Distinct().ToList();
                }
                // Stock is displayed only when function "150" exists and its right type is
                // Administration; with any other right type the property is not set here.
                if ((Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("150") != null) && (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("150")!.RightType == RightType.Administration))
                {
                    lookupSupplyFilter.IsStockDisplayed = true;
                }
                // The Demand status is passed only for a single action. Its status id is compared
                // with the enum's data value parsed with the invariant culture, so the comparison
                // does not depend on the user's locale.
                if (actions is not null && actions.Count == 1)
                {
                    Common.Action.Action action = actions.First();
                    if (action.ActionDescription != null && action.ActionDescription.ActionStatusId == int.Parse(EnumHelper.GetDataValue(ActionStatuses.Demand), CultureInfo.InvariantCulture))
                    {
                        lookupSupplyFilter.ActionStatus = ActionStatuses.Demand;
                    }
                }

                loadingListManager.GetEntities(lookupSupplyFilter);
            }

            if (supplyTargetIdsSet.IsNotNullOrEmpty())
            {
                // Supply target and batch number lookups request every collected id with no cache
                // check.
                LookupActionSupplyTargetFilter lookupActionSupplyTargetFilter = new LookupActionSupplyTargetFilter
                {
                    IdsToLoad = supplyTargetIdsSet!,
                    LoadingLevel = LoadingLevel.Level3,
                    DataKinds = DataKinds.Self
                };

                loadingListManager.GetEntities(lookupActionSupplyTargetFilter);
            }

            if (supplyBatchNumberIdsSet.IsNotNullOrEmpty())
            {
                LookupSupplyBatchNumberFilter lookupSupplyBatchNumberFilter = new LookupSupplyBatchNumberFilter
                {
                    IdsToLoad = supplyBatchNumberIdsSet!,
                    LoadingLevel = LoadingLevel.Level3,
                    DataKinds = DataKinds.Self
                };

                loadingListManager.GetEntities(lookupSupplyBatchNumberFilter);
            }

            // Units, like sources, are requested on every call, here with all dependencies.
            loadingListManager.GetEntities(new LookupUnitFilter { LoadingLevel = LoadingLevel.AllDependencies });

            if(goodpracticeIds is not null && goodpracticeIds.Any())
            {

                // ToHashSet removes duplicate good practice ids collected across actions before
                // they become the filter's ids.
                loadingListManager.GetEntities(new LookupGoodPracticeFilter { LoadingLevel = LoadingLevel.Level3, IdsToLoad = goodpracticeIds.ToHashSet(), DataKinds = DataKinds.Self });
            }

            if (fertilizerApplicationMethodIds is not null && fertilizerApplicationMethodIds.Any())
            {
                // Fertilizer application methods, treatment origins, effluent treatments and
                // phenological stages each get one filter holding their whole id set, with no
                // cache check.
                loadingListManager.GetEntities(new LookupFertilizerApplicationMethodFilter { LoadingLevel = LoadingLevel.Level3, IdsToLoad = fertilizerApplicationMethodIds });
            }

            if(treatmentOriginIds is not null && treatmentOriginIds.Any())
            {
                loadingListManager.GetEntities(new LookupTreatmentOriginFilter { LoadingLevel = LoadingLevel.Level3, IdsToLoad =  treatmentOriginIds });
            }

            if (effluentIds is not null && effluentIds.Any())
            {
                loadingListManager.GetEntities(new LookupEffluentTreatmentFilter { LoadingLevel = LoadingLevel.Level3, IdsToLoad = effluentIds });
            }
            
            if (productionCompaniesId is not null && productionCompaniesId.Any())
            {
                // Producer ids missing from the external third cache are the only ones requested.
                InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntitiesInCache(productionCompaniesId!, out var thirdsNotInCache);
                if (thirdsNotInCache.Any())
                {
                    // Producers are loaded as producer company thirds, farm included, for the
                    // default company. The farm group comes from the first described action and
                    // falls back to the default value when no action has a description, which can
                    // happen because producer ids come from supplies alone.
                    LookupExternalThirdFilter lookupProducerCompaniesFilter = new()
                    {
                        IdsToLoad = new HashSet<Guid>(thirdsNotInCache),
                        LoadingLevel = LoadingLevel.Level3,
                        IsFarmIncluded = true,
                        ThirdKinds = ThirdKinds.ProducerCompany,
                        FarmThirdKinds = ThirdKinds.ProducerCompany,
                        CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(DefaultFilter),
                        FarmGroupId = actions!.FirstOrDefault(a => a.ActionDescription != null)?.ActionDescription!.FarmGroupId ?? default,
                    };
                    loadingListManager.GetEntities(lookupProducerCompaniesFilter);
                }
            }

            if (phenologicalStageIds is not null && phenologicalStageIds.Any())
            {
                loadingListManager.GetEntities(new LookupPhenologicalStageFilter { LoadingLevel = LoadingLevel.Level3, IdsToLoad = phenologicalStageIds });
            }

            // LoadEntities runs once, after every filter was given to the manager, and writes its
            // result into businessResult, replacing what the caller passed.
            loadingListManager.LoadEntities(this, out businessResult);

            // Violations from any of the queued lookups stop the method through
            // ThrowBusinessResult; without violations the method returns normally.
            if (businessResult!.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
        #endregion
    }
}
