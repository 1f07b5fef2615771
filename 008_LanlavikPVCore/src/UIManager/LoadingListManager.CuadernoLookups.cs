/*
 * Queues lookup queries for a later batch load and decides where each set of results is stored.
 * Each GetEntities overload appends a Filter to _filters, pairing the caller's lookup filter with
 * a callback. Before appending, it records _filters.Count. Its callback later reads the
 * LookupLoadingEntity at that same index, so the result list has to come back in the order the
 * filters were queued. The callback converts the raw entities through LoadingListManagerHelper<T>
 * and ignores a null result. It then resolves the matching data provider from the IObjectProvider
 * it receives. Depending on the lookup type, the provider caches the entities under the producing
 * filter (AddToCache), or receives them with no filter key through AddAllEntities or, for sources,
 * AddEntities; two overloads queue filters whose callbacks store nothing.
 */
using Lanlavik.ComponentModel;
using IW;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Claim;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Naming;
using Lanlavik.PV.Core.List.Operation.Cuaderno;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.PACList;
using Lanlavik.PV.Core.List.Rootstock;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Core.Source;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.Farm.PLVH;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.Third.Farm.PLVH;
using Lanlavik.PV.Core.Mileos;


namespace Lanlavik.PV.Core.UIManager
{
    public partial class LoadingListManager
    {
        #region API

        #region Economic

        /// <summary>
        /// Queues the other-credit-cost-kind lookup; nothing is fetched here. Every overload below
        /// follows the same steps: remember the slot index, wrap the filter with a callback, append
        /// it. Calling it twice with the same filter queues two entries, each with its own slot and
        /// its own captured index.
        /// </summary>
        public void GetEntities(LookupOtherCreditCostKindFilter filter)
        {
            // The index this filter will occupy, taken before the Add so it equals the new entry's
            // position: with three filters already queued, pos is 3. The lambda captures this
            // local, so each call keeps its own index even though _filters keeps growing
            // afterwards.
            var pos = _filters.Count;
            // LookupFilter is the query the batch load runs; AddToCache is called afterwards with
            // the provider container and the result list covering every queued filter.
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // Picks this filter's result by the captured index, which is only correct if
                    // the result list is in the same order as _filters; a list shorter than pos +
                    // 1 would make this indexer throw. The helper turns the raw entities into
                    // typed LookupOtherCreditCostKind items.
                    var queryEntities = LoadingListManagerHelper<LookupOtherCreditCostKind>.GetEntities(lookupEntities[pos].Entities);
                    // When the helper yields null, no provider is resolved and nothing is stored
                    // for this filter.
                    if (queryEntities != null)
                    {
                        // Resolves the provider by its Description key and stores the entities
                        // keyed by the captured filter instance that produced them.
                        module.InstanceFor<LookupOtherCreditCostDataProvider>(LookupOtherCreditCostDataProvider.Description)
                            .AddToCache(filter, queryEntities);
                    }

                }
            };

            // Appending only after pos is computed keeps pos equal to this entry's index; reading
            // Count after the Add would point the callback one slot past its own result.
            _filters.Add(entityFilter);
        }
        #endregion

        #region Crop

        /// <summary>
        /// Queues the farmstar variety lookup; like the credit-cost kind, its callback caches
        /// results under the filter that produced them.
        /// </summary>
        public void GetEntities(LookupFarmstarVarietyFilter filter)
        {
            // Captured slot index: if the list was empty before this call, pos is 0 and the
            // callback reads lookupEntities[0].
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // If fewer results come back than filters were queued, this index is out of
                    // range and the callback throws rather than skipping.
                    var queryEntities = LoadingListManagerHelper<LookupFarmstarVariety>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupFarmstarVarietyDataProvider>(LookupFarmstarVarietyDataProvider.Description)
                            .AddToCache(filter, queryEntities);
                    }

                }
            };

            _filters.Add(entityFilter);
        }

        /// <summary>
        /// Queues the variety outlet lookup with a per-filter cache, keyed by the same filter
        /// object the caller passed in.
        /// </summary>
        public void GetEntities(LookupVarietyOutletFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupVarietyOutlet>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupVarietyOutletDataProvider>(LookupVarietyOutletDataProvider.Description)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Parcels

        /// <summary>
        /// Queues the production kind lookup. Unlike the per-filter overloads, the callback hands
        /// results to AddAllEntities, which takes no filter key, so the filter shapes only what is
        /// loaded, not the key it is stored under.
        /// </summary>
        public void GetEntities(LookupProductionKindFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupProductionKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        // The provider is resolved here by Description, while most overloads
                        // further down use ContextDescription; each overload passes the key
                        // constant exposed by its own provider type.
                        module.InstanceFor<LookupProductionKindDataProvider>(LookupProductionKindDataProvider.Description)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Third   

        /// <summary>
        /// Queues the regional office kind lookup; results go to the provider through
        /// AddAllEntities, with no filter key.
        /// </summary>
        public void GetEntities(LookupRegionalOfficeKindFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupRegionalOfficeKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupRegionalOfficeKindDataProvider>(LookupRegionalOfficeKindDataProvider.Description)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Map

        /// <summary>
        /// Queues the ZDH density lookup; results are cached under the filter that produced them.
        /// </summary>
        public void GetEntities(LookupZDHDensityFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupZDHDensity>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupZDHDensityDataProvider>(LookupZDHDensityDataProvider.Description)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }

        #endregion


        #region Fertilizing

        /// <summary>
        /// Queues the OAD command kind lookup; results are cached under the filter that produced
        /// them.
        /// </summary>
        public void GetEntities(LookupOADCommandKindFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupOADCommandKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupOADCommandKindDataProvider>(LookupOADCommandKindDataProvider.Description)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Rootstock

        /// <summary>
        /// Queues the rootstock lookup, whose results go into the provider through AddAllEntities.
        /// </summary>
        public void GetEntities(LookupRootstockFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupRootstock>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        // From this overload on, most providers are resolved by ContextDescription
                        // rather than Description.
                        module.InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Claim

        /// <summary>
        /// Queues the claim lookup with a per-filter cache keyed by the caller's filter, resolved
        /// by Description.
        /// </summary>
        public void GetEntities(LookupClaimFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupClaim>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupClaimDataProvider>(LookupClaimDataProvider.Description)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Naming

        /// <summary>
        /// Queues the naming lookup; results are passed to AddAllEntities on the provider resolved
        /// by ContextDescription.
        /// </summary>
        public void GetEntities(LookupNamingFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupNaming>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Map

        /// <summary>
        /// Queues the object business kind lookup, caching per filter but resolving the provider by
        /// ContextDescription.
        /// </summary>
        public void GetEntities(LookupObjectBusinessKindFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupObjectBusinessKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.ContextDescription)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Spreading

        /// <summary>
        /// Queues the spreading unit lookup with a per-filter cache on the provider resolved by
        /// ContextDescription.
        /// </summary>
        public void GetEntities(LookupSpreadingUnitFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupSpreadingUnit>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupSpreadingUnitDataProvider>(LookupSpreadingUnitDataProvider.ContextDescription)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region SoilAnalysis

        /// <summary>
        /// Queues the analysis data method lookup; results are handed to AddAllEntities with no
        /// filter key.
        /// </summary>
        public void GetEntities(LookupAnalysisDataMethodFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupAnalysisDataMethod>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupAnalysisDataMethodDataProvider>(LookupAnalysisDataMethodDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);


        }
        #endregion

        #region ElementContentClass

        /// <summary>
        /// Queues the element content class lookup; results are handed to AddAllEntities with no
        /// filter key.
        /// </summary>
        public void GetEntities(LookupElementContentClassFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupElementContentClass>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupElementContentClassDataProvider>(LookupElementContentClassDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Farm   

        /// <summary>
        /// Queues the farm benefit kind lookup; results are handed to AddAllEntities with no filter
        /// key.
        /// </summary>
        public void GetEntities(LookupFarmBenefitKindFilter filter)
        {
            var pos = _filters.Count;
            
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupFarmBenefitKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupFarmBenefitKindDataProvider>(LookupFarmBenefitKindDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region BotanicalSpecies
        /// <summary>
        /// Queues the botanical species lookup with a callback that stores nothing, so its result
        /// is dropped once the batch load returns. No pos is captured because the callback never
        /// reads the result list.
        /// </summary>
        public void GetEntities(LookupBotanicalSpeciesFilter filter)
        {
            // Even with an empty callback, this entry takes a slot in _filters. Filters queued
            // after it capture indexes that count this slot, so the result list still needs an
            // entry at this position for them to line up.
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // Pas de cache pour l'instant
                }
            };
            _filters.Add(entityFilter);
        }

        #endregion

        #region Action
        /// <summary>
        /// Queues the action status lookup, again with a callback that stores nothing and captures
        /// no index; its slot still counts toward the positions captured by later filters.
        /// </summary>
        public void GetEntities(LookupActionStatusFilter filter)
        {
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    //Pas de cache pour l'instant
                }
            };
            _filters.Add(entityFilter);
        }
        #endregion

        #region Source
        /// <summary>
        /// Queues the source lookup. It is the only overload that calls AddEntities on its provider
        /// instead of AddToCache or AddAllEntities.
        /// </summary>
        public void GetEntities(LookupSourceFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupSource>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        // AddEntities takes no filter key, so the source filter affects only which
                        // entities are loaded.
                        module.InstanceFor<LookupSourceDataProvider>(LookupSourceDataProvider.ContextDescription)
                            .AddEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }

        #endregion

        #region OrchardPlantingDate
        /// <summary>
        /// Queues the orchard planting date lookup with a per-filter cache on the provider resolved
        /// by ContextDescription.
        /// </summary>
        public void GetEntities(LookupOrchardPlantingDateFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupOrchardPlantingDate>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupOrchardPlantingDateDataProvider>(LookupOrchardPlantingDateDataProvider.ContextDescription)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup Hemp Cultivation Destination

        /// <summary>
        /// Queues the hemp cultivation destination lookup with a per-filter cache keyed by the
        /// caller's filter.
        /// </summary>
        public void GetEntities(LookupHempCultivationDestinationFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupHempCultivationDestination>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupHempCultivationDestinationDataProvider>(LookupHempCultivationDestinationDataProvider.ContextDescription)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }

        #endregion

        #region CuadernoCatalogs
        /// <summary>
        /// Queues the interplanting cover lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupInterplantingCoverFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupInterplantingCover>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupInterplantingCoverDataProvider>(LookupInterplantingCoverDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region PloughingBook
        /// <summary>
        /// Queues the ploughing period lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupPloughingPeriodFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupPloughingPeriod>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupPloughingPeriodDataProvider>(LookupPloughingPeriodDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region PreventiveMeasure
        /// <summary>
        /// Queues the preventive measure lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupPreventiveMeasureFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupPreventiveMeasure>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupPreventiveMeasureDataProvider>(LookupPreventiveMeasureDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region LookupMeasureEfficiency
        /// <summary>
        /// Queues the measure efficiency lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupMeasureEfficiencyFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupMeasureEfficiency>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupMeasureEfficiencyDataProvider>(LookupMeasureEfficiencyDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup - Divers
        /// <summary>
        /// Queues the agricultural activity detail lookup; results go to AddAllEntities with no
        /// filter key.
        /// </summary>
        public void GetEntities(LookupAgriculturalActivityDetailFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupAgriculturalActivityDetail>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupAgriculturalActivityDetailDataProvider>(LookupAgriculturalActivityDetailDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup - CoverKind
        /// <summary>
        /// Queues the cover kind lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupCoverKindFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupCoverKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupCoverKindDataProvider>(LookupCoverKindDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup - WaterOrigin
        /// <summary>
        /// Queues the water origin lookup, cached under the filter that produced it.
        /// </summary>
        public void GetEntities(LookupWaterOriginFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupWaterOrigin>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupWaterOriginDataProvider>(LookupWaterOriginDataProvider.ContextDescription)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup - RenewableEnergy
        /// <summary>
        /// Queues the renewable energy lookup, cached under the filter that produced it.
        /// </summary>
        public void GetEntities(LookupRenewableEnergyFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupRenewableEnergy>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupRenewableEnergyDataProvider>(LookupRenewableEnergyDataProvider.ContextDescription)
                            .AddToCache(filter, queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup - AutonomousCommunity
        /// <summary>
        /// Queues the autonomous community lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupAutonomousCommunityFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupAutonomousCommunity>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupAutonomousCommunityDataProvider>(LookupAutonomousCommunityDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Lookup - MileosTechnician
        /// <summary>
        /// Queues the Mileos technician lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupMileosTechnicianFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupMileosTechnician>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupMileosTechnicianDataProvider>(LookupMileosTechnicianDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #region Action - Cuaderno

        /// <summary>
        /// Queues the harvest finality lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupHarvestFinalityFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupHarvestFinality>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupHarvestFinalityDataProvider>(LookupHarvestFinalityDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion
        #region Lookup - Community
        /// <summary>
        /// Queues the community lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupCommunityFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupCommunity>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupCommunityDataProvider>(LookupCommunityDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion
        #region Lookup - FarmMode
        /// <summary>
        /// Queues the farm mode lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupFarmModeFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupFarmMode>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupFarmModeDataProvider>(LookupFarmModeDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion
        #region Lookup - RegionKind
        /// <summary>
        /// Queues the region kind lookup; results go to AddAllEntities with no filter key.
        /// </summary>
        public void GetEntities(LookupRegionKindFilter filter)
        {
            var pos = _filters.Count;
            Filter entityFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var queryEntities = LoadingListManagerHelper<LookupRegionKind>.GetEntities(lookupEntities[pos].Entities);
                    if (queryEntities != null)
                    {
                        module.InstanceFor<LookupRegionKindDataProvider>(LookupRegionKindDataProvider.ContextDescription)
                            .AddAllEntities(queryEntities);
                    }
                }
            };

            _filters.Add(entityFilter);
        }
        #endregion

        #endregion

        #region Class Filter
        /// <summary>
        /// Pairs a lookup query with the step that stores its result. The entry carries no index of
        /// its own; the only link to its result is the position captured inside AddToCache. Entries
        /// in _filters therefore have to keep their order between registration and the callback
        /// run.
        /// </summary>
        private class Filter
        {
            #region API

            #region Properties

            /// <summary>
            /// The query to run, typed as the base class so that filters of every lookup type can
            /// share one list.
            /// </summary>
            public LookupFilterBase LookupFilter { get; set; }
            /// <summary>
            /// Receives the container to resolve data providers from and the result list for all
            /// queued filters, not just this one; each callback picks its own entry by position.
            /// </summary>
            public Action<IObjectProvider, List<LookupLoadingEntity>> AddToCache { get; set; }
            #endregion

            #endregion
        }
        #endregion
    }
}
