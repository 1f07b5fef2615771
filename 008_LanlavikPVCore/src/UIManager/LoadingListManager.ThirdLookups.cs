/*
 * Queues lookup requests into the shared _filters list, one entry per call, and pairs each request
 * with a callback that later stores its share of a batched reply in a data provider's cache. Each
 * overload records its queue position and builds a Filter. That Filter's LookupFilter is either
 * the caller's filter or one the provider derives from it. The callback receives an object
 * provider and the whole reply list, converts its own slot with LoadingListManagerHelper, and
 * passes a non-null result to the provider resolved by its key. The reply must come back in queue
 * order, and _filters must not be reordered or trimmed before the callbacks run.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.Leaf;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.UIManager
{
    public partial class LoadingListManager
    {
        /// <summary>
        /// Company-labor lookup. The caller's filter is queued unchanged, and the reply is stored
        /// as a flat list through AddEntities, without the filter.
        /// </summary>
        public void GetEntities( LookupCompanyLaborFilter filter)
        {
            // The slot this request will occupy is the current count, taken before the add below.
            // The batch reply is read by position, so the lookup lists must come back in the same
            // order the filters were queued. Example: two filters already queued gives pos 2, and
            // this callback reads lookupEntities[2].
            var pos = _filters.Count;
            // The Filter only pairs the request with its callback and nothing is loaded here. The
            // delegate runs later, when a reply list is handed to it together with an object
            // provider.
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    // pos is captured by the closure, so this reads the slot fixed at queue time,
                    // not a value computed when the reply arrives. If the reply list is shorter
                    // than the queue, this index throws.
                    var entities = LoadingListManagerHelper<LookupCompanyLabor>.GetEntities(lookupEntities[pos].Entities);
                    // A null result leaves the cache untouched rather than clearing it.
                    if (entities != null)
                        module.InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).AddEntities(entities);}
            };
            // Adding is the last step, so the entry lands exactly at index pos. Example: with 2
            // entries queued, Count is read as 2 and the entry is added at index 2. Reading Count
            // after the add would give 3, and the callback would then read the next request's
            // reply.
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Service-provider lookup. It has the same queue-and-callback shape, but the provider
        /// stores the list through AddToCache, and the filter is not passed along.
        /// </summary>
        public void GetEntities(LookupServiceProviderFilter filter)
        {

            // Captured before the add so that pos equals this filter's index in _filters and in
            // the batch reply.
            var pos = _filters.Count;
            // The lambda and the anonymous-delegate forms used across these overloads have the
            // same signature, taking an IObjectProvider and the reply list.
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // Reads the reply slot that matches this filter's queue position.
                    var entities = LoadingListManagerHelper<LookupServiceProvider>.GetEntities(lookupEntities[pos].Entities);
                    // A null conversion result is skipped, so the provider keeps whatever it
                    // already held for this lookup.
                    if (entities != null)
                        module.InstanceFor<LookupServiceProviderDataProvider>(LookupServiceProviderDataProvider.ContextDescription).AddToCache(entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// External-third lookup. The caller's filter is both queued and handed to the provider
        /// together with the converted list.
        /// </summary>
        public void GetEntities(LookupExternalThirdFilter filter)
        {

            // pos is this filter's index in _filters and therefore in the batch reply.
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // lookupEntities[pos].Entities is this request's raw payload, and the helper
                    // converts it to LookupExternalThird items.
                    var entities = LoadingListManagerHelper<LookupExternalThird>.GetEntities(lookupEntities[pos].Entities);
                    // This provider receives the filter as well as the entities, so the cached
                    // list is stored under the request that produced it.
                    if (entities != null)
                        module.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.ContextDescription).AddEntities(filter, entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Farm lookup. The caller's filter is queued unchanged, and the reply is stored as one
        /// list through AddToCache, without the filter.
        /// </summary>
        public void GetEntities(LookupFarmFilter filter)
        {

            // pos indexes both _filters and the reply list; both must keep queue order.
            var pos = _filters.Count;
            // The callback resolves the provider from the module argument it is given, not from
            // the manager's own _module.
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var entities = LoadingListManagerHelper<LookupFarm>.GetEntities(lookupEntities[pos].Entities);
                    // This provider is resolved by Description, not ContextDescription as most
                    // others here are.
                    if (entities != null)
                        module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).AddToCache(entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Farm-group lookup. It queues the caller's filter, and its reply goes to AddEntities
        /// under the provider's ContextDescription key.
        /// </summary>
        public void GetEntities(LookupFarmGroupFilter filter)
        {

            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // The helper converts this request's slot into LookupFarmGroup items. A null
                    // result is possible and is checked on the next line.
                    var entities = LoadingListManagerHelper<LookupFarmGroup>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.ContextDescription).AddEntities(entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Farm-labor-kind lookup, following the flat-list pattern: caller's filter,
        /// ContextDescription key, AddEntities.
        /// </summary>
        public void GetEntities(LookupFarmLaborKindFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    // Only the Entities of the slot at pos are converted. The other entries in
                    // lookupEntities belong to other queued requests.
                    var entities = LoadingListManagerHelper<LookupFarmLaborKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);

        }

        /// <summary>
        /// Third-party lookup. The caller's filter is queued, and the same filter is passed to
        /// AddToCache with the converted list.
        /// </summary>
        public void GetEntities(LookupThirdFilter filter)
        {

            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    // The converted list is typed as LookupThird, matching the provider that
                    // receives it.
                    var entities = LoadingListManagerHelper<LookupThird>.GetEntities(lookupEntities[pos].Entities);
                    // The filter is passed along with the entities, so the third-party cache is
                    // filled per request rather than as one flat list.
                    if (entities != null)
                        module.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.ContextDescription).AddToCache(filter, entities);}
            };
            _filters.Add(lookupFilter);

        }

        /// <summary>
        /// Third-kind lookup, stored as a flat list through AddEntities under ContextDescription.
        /// </summary>
        public void GetEntities(LookupThirdKindFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupThirdKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupThirdKindDataProvider>(LookupThirdKindDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// User lookup works differently. The provider first turns the caller's filter into its own
        /// loading filter, and that derived filter is what gets queued and later passed to Add.
        /// </summary>
        public void GetEntities(UserFilter filter)
        {
            // pos is taken before the early return. When nothing is queued, no index is consumed,
            // so later filters still line up with the reply.
            var pos = _filters.Count;
            // _module is used at queue time to build the loading filter. The callback instead uses
            // the module it receives when the reply is processed.
            var lookupFilter = new Filter()
            {
                LookupFilter = _module.InstanceFor<UserDataProvider>(UserDataProvider.ContextDescription).GetLoadingFilter(filter)
            };
            // A null loading filter means no request is queued and no callback is registered for
            // this call.
            if (lookupFilter.LookupFilter == null)
                return;
            // The callback is attached only after the null check, so every queued entry has a
            // non-null LookupFilter.
            lookupFilter.AddToCache = (module, lookupEntities) =>
            {
                // The closure captures lookupFilter, so Add receives the derived filter stored on
                // this same Filter, not the caller's original argument.
                var temp = LoadingListManagerHelper<PVUser>.GetEntities(lookupEntities[pos].Entities);
                // The cast back to UserFilter requires GetLoadingFilter to return a UserFilter.
                // Any other type would throw here, while the reply is processed, not while
                // queuing.
                if (temp != null)
                    module.InstanceFor<UserDataProvider>(UserDataProvider.ContextDescription).Add((UserFilter)lookupFilter.LookupFilter, temp);
            };
            // Only entries that passed the null check reach the queue, so every index in _filters
            // has a callback.
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Plot-surface-kind lookup. The caller's filter is queued unchanged, and the reply is
        /// passed to the provider's Add method.
        /// </summary>
        public void GetEntities(LookupPlotSurfaceKindFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupPlotSurfaceKind>.GetEntities(lookupEntities[pos].Entities);
                    // This provider takes the list through Add rather than AddEntities.
                    if (entities != null)
                        module.InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).Add(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Harvest lookup follows the user pattern. The provider, resolved by Description, derives
        /// the loading filter and may decline by returning null.
        /// </summary>
        public void GetEntities(LookupHarvestFilter filter)
        {
            // Taken before the possible early return; an unqueued request never shifts the
            // positions of the others.
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = _module.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetLoadingFilter(filter)
            };
            // Nothing is queued when the provider supplies no loading filter.
            if (lookupFilter.LookupFilter == null)
                return;
            // The callback sees the provider's derived filter through lookupFilter, and Add is
            // keyed by it.
            lookupFilter.AddToCache = (module, lookupEntities) =>
            {
                var temp = LoadingListManagerHelper<LookupHarvest>.GetEntities(lookupEntities[pos].Entities);
                // The cast to LookupHarvestFilter holds only if GetLoadingFilter returns that
                // type.
                if (temp != null)
                    module.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).Add((LookupHarvestFilter)lookupFilter.LookupFilter, temp);
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Leaf-analysis lookup. The provider under Description derives the loading filter, and the
        /// reply is added together with that derived filter.
        /// </summary>
        public void GetEntities(LookupLeafAnalysisFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = _module.InstanceFor<LookupLeafAnalysisDataProvider>(LookupLeafAnalysisDataProvider.Description).GetLoadingFilter(filter)
            };
            // Returning here keeps _filters and the reply in step, because pos is discarded
            // unused.
            if (lookupFilter.LookupFilter == null)
                return;
            // As in the harvest overload, the callback is attached only once a non-null loading
            // filter is known.
            lookupFilter.AddToCache = (module, lookupEntities) =>
            {
                var temp = LoadingListManagerHelper<LookupLeafAnalysis>.GetEntities(lookupEntities[pos].Entities);
                // Add is given the derived filter cast back to LookupLeafAnalysisFilter together
                // with the converted list.
                if (temp != null)
                    module.InstanceFor<LookupLeafAnalysisDataProvider>(LookupLeafAnalysisDataProvider.Description).Add((LookupLeafAnalysisFilter)lookupFilter.LookupFilter, temp);
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Irrigation-water-analysis lookup, using the same derive-then-queue flow as leaf analysis
        /// and the same Description key.
        /// </summary>
        public void GetEntities(LookupIrrigationWaterAnalysisFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = _module.InstanceFor<LookupIrrigationWaterAnalysisDataProvider>(LookupIrrigationWaterAnalysisDataProvider.Description).GetLoadingFilter(filter)
            };
            // No request is queued when the provider returns no loading filter.
            if (lookupFilter.LookupFilter == null)
                return;
            lookupFilter.AddToCache = (module, lookupEntities) =>
            {
                // The slot at pos is converted to LookupIrrigationWaterAnalysis items before being
                // cached.
                var temp = LoadingListManagerHelper<LookupIrrigationWaterAnalysis>.GetEntities(lookupEntities[pos].Entities);
                if (temp != null)
                    module.InstanceFor<LookupIrrigationWaterAnalysisDataProvider>(LookupIrrigationWaterAnalysisDataProvider.Description).Add((LookupIrrigationWaterAnalysisFilter)lookupFilter.LookupFilter, temp);
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Harvest-movement lookup builds its callback in the initializer, before the null check.
        /// When the loading filter is null, the whole Filter is dropped and the callback is never
        /// registered.
        /// </summary>
        public void GetEntities(LookupHarvestMovementFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = _module.InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetLoadingFilter(filter),
                AddToCache = (module, lookupEntities) =>
                {
                    // Here Add receives only the converted list. The derived filter is used for
                    // the request but is not passed to the provider.
                    var temp = LoadingListManagerHelper<LookupHarvestMovement>.GetEntities(lookupEntities[pos].Entities);
                    if (temp != null)
                        module.InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).Add(temp);
                }
            };
            // pos stays unused on this path, so the positions of later filters are unaffected.
            if (lookupFilter.LookupFilter == null)
                return;
            // Example: the queue holds 3 entries and this call gets a null loading filter, so
            // Count stays 3. A following crop call then takes pos 3 and reads lookupEntities[3].
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Animal-category lookup, stored as a flat list through AddEntities under
        /// ContextDescription.
        /// </summary>
        public void GetEntities(LookupAnimalCategoryFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    // Converts this request's slot to LookupAnimalCategory items.
                    var entities = LoadingListManagerHelper<LookupAnimalCategory>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Burying-delay lookup, using the same flat-list flow with the caller's filter queued
        /// unchanged.
        /// </summary>
        public void GetEntities(LookupBurryingDelayFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupBurryingDelay>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Burying-mode lookup, using the same flat-list flow as the delay lookup above.
        /// </summary>
        public void GetEntities(LookupBurryingModeFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupBurryingMode>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Crop lookup. The reply goes to the crop provider through AddEntities, and the filter is
        /// not kept.
        /// </summary>
        public void GetEntities(LookupCropFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupCrop>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Growth-stage lookup, stored through AddEntities under ContextDescription.
        /// </summary>
        public void GetEntities(LookupGrowthStageFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupGrowthStage>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Variety lookup. The provider is resolved by Description rather than ContextDescription,
        /// and the list is stored through Add.
        /// </summary>
        public void GetEntities(LookupVarietyFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var entities = LoadingListManagerHelper<LookupVariety>.GetEntities(lookupEntities[pos].Entities);
                    // The variety provider receives only the converted list, with no filter.
                    if (entities != null)
                        module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Add(entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Motivation lookup, using the flat-list flow with AddEntities.
        /// </summary>
        public void GetEntities(LookupMotivationFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupMotivation>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Operation lookup, using the flat-list flow with AddEntities.
        /// </summary>
        public void GetEntities(LookupOperationFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupOperation>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Soil-kind lookup, using the flat-list flow with AddEntities.
        /// </summary>
        public void GetEntities(LookupSoilKindFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupSoilKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupSoilKindDataProvider>(LookupSoilKindDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Action-supply-target lookup. Its provider is resolved by Description, and the caller's
        /// filter is passed to AddToCache with the list.
        /// </summary>
        public void GetEntities(LookupActionSupplyTargetFilter filter)
        {

            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    var entities = LoadingListManagerHelper<LookupActionSupplyTarget>.GetEntities(lookupEntities[pos].Entities);
                    // The filter here is the method parameter captured by the closure, the same
                    // value that was queued as LookupFilter.
                    if (entities != null)
                        module.InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description).AddToCache(filter, entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Supply-batch-number lookup, stored through AddEntities under ContextDescription.
        /// </summary>
        public void GetEntities(LookupSupplyBatchNumberFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupSupplyBatchNumber>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupSupplyBatchNumberDataProvider>(LookupSupplyBatchNumberDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Target lookup, stored through AddEntities under ContextDescription.
        /// </summary>
        public void GetEntities(LookupTargetFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupTarget>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupTargetDataProvider>(LookupTargetDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Plot lookup uses the derive-then-queue flow. The provider under Description supplies the
        /// loading filter, and null means nothing is queued.
        /// </summary>
        public void GetEntities(LookupPlotFilter filter)
        {
            // pos is fixed before the provider is consulted; if nothing is queued the value is
            // simply dropped.
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = _module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetLoadingFilter(filter)
            };
            if (lookupFilter.LookupFilter == null)
                return;
            // The callback is attached only after a non-null loading filter is known. It adds the
            // reply keyed by that derived filter.
            lookupFilter.AddToCache = (module, lookupEntities) =>
            {
                var temp = LoadingListManagerHelper<LookupPlot>.GetEntities(lookupEntities[pos].Entities);
                // The cast to LookupPlotFilter relies on GetLoadingFilter returning that type.
                if (temp != null)
                    module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).Add((LookupPlotFilter)lookupFilter.LookupFilter, temp);
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Surface lookup, stored through AddEntities under ContextDescription.
        /// </summary>
        public void GetEntities(LookupSurfaceFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupSurface>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Supply lookup. The caller's filter is passed with the list to AddToCache under
        /// ContextDescription.
        /// </summary>
        public void GetEntities(LookupSupplyFilter filter)
        {
            var pos = _filters.Count;
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = (module, lookupEntities) =>
                {
                    // Converts the slot at pos to LookupSupply items. A null result leaves the
                    // supply cache as it was.
                    var entities = LoadingListManagerHelper<LookupSupply>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.ContextDescription).AddToCache(filter, entities);
                }
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Permet de charger les informations sur les méthodes d'application des fertilisants / phyto.
        /// </summary>
        public void GetEntities(LookupFertilizerApplicationMethodFilter filter)
        {
            // pos equals this filter's index once it is added below, matching its slot in the
            // batch reply.
            var pos = _filters.Count;
            // Fertilizer-application-method lookup, stored as a flat list through AddEntities
            // under ContextDescription.
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    // The helper's type argument fixes the item type,
                    // LookupFertilizerApplicationMethod, that reaches the provider.
                    var entities = LoadingListManagerHelper<LookupFertilizerApplicationMethod>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupFertilizerApplicationMethodDataProvider>(LookupFertilizerApplicationMethodDataProvider.ContextDescription).AddEntities(entities);}
            };
            _filters.Add(lookupFilter);
        }

        /// <summary>
        /// Permet de charger les informations sur les stades phenologiques.
        /// </summary>
        public void GetEntities(LookupPhenologicalStageFilter filter)
        {
            // As in every method here, the reply slot is the queue position at the time of the
            // call.
            var pos = _filters.Count;
            // Phenological-stage lookup, stored as a flat list through AddEntities under
            // ContextDescription.
            var lookupFilter = new Filter()
            {
                LookupFilter = filter,
                AddToCache = delegate ( IObjectProvider module, List<LookupLoadingEntity> lookupEntities) {
                    var entities = LoadingListManagerHelper<LookupPhenologicalStage>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                        module.InstanceFor<LookupPhenologicalStageDataProvider>(LookupPhenologicalStageDataProvider.ContextDescription).AddEntities(entities);}
            };
            // Adding as the last step means the queue's new length is the pos the next overload
            // call will record.
            _filters.Add(lookupFilter);
        }
    }
}
