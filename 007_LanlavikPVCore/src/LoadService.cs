/*
 * Answers a client's batch of lookup filters in one call. For each filter, in order, it loads a
 * list and wraps it with the filter into a LookupLoadingEntity, and collects every violation into
 * one BusinessResult returned through the out parameter. A filter whose exact runtime type is a
 * key of LoadsOfAll is served by that parameterless load. One listed in LoadServices is served by
 * a new instance of the mapped service type, and any other by one LoadListService shared across
 * the call. LoadList picks the service method by reflection and ListOf unwraps results that come
 * as a BusinessResult, so a filter with no matching method still gets an entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Holds no instance fields of its own: each LoadEntities call builds its own services and
    /// result, so entries and violations never carry over from one call to the next.
    /// </summary>
    public class LoadService : Lanlavik.ServiceModel.ServiceBase, ILoadService
    {
        /// <summary>
        /// Loads the lists of the client's loading lists in one call: for each filter, in their order, the list the
        /// list service (or the lookup service <see cref="LoadServices"/> names for it) loads for a filter of that type (an
        /// empty list when it loads none), as one loading entry.
        /// </summary>
        public List<LookupLoadingEntity> LoadEntities(List<LookupFilterBase> filters, out BusinessResult businessResult)
        {
            // One result gathers the violations of every filter's load; a load that reports
            // violations does not stop the loop, so callers get all entries and all violations
            // together.
            businessResult = new BusinessResult();
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            // Created once and reused for every filter found in neither map, unlike mapped
            // services, which are instantiated anew for each filter.
            var loadListService = new Lanlavik.PV.Core.List.LoadListService();
            foreach (LookupFilterBase filter in filters)
            {
                IList list;
                // Keys are matched on the exact runtime type, so a subclass of a listed filter
                // type is not served here and falls through to LoadServices or to the list
                // service.
                if (LoadsOfAll.TryGetValue(filter.GetType(), out System.Func<BusinessResult> loadAll))
                {
                    // The load takes no filter, so the filter's own criteria do not narrow this
                    // list; the BusinessResult it returns is merged and unwrapped by ListOf.
                    list = ListOf(loadAll(), businessResult);
                }
                else
                {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // mapped type; two filters mapped to the same service type still get two
                    // separate instances.
                    object service = LoadServices.TryGetValue(filter.GetType(), out System.Type serviceType) ? System.Activator.CreateInstance(serviceType) : loadListService;
                    // Gets null when the service has no method taking this filter type;
                    // AddBusinessEntities turns that into an empty collection rather than dropping
                    // the filter.
                    list = LoadList(service, filter, businessResult);
                }
                // Overloads are resolved from the static types LookupFilterBase and IList, so this
                // calls the general overload, which adds exactly one entry; the output therefore
                // holds one entry per filter, in filter order. Example: filters [city, plot] give
                // two entries, city first.
                lookupLoadingEntities.AddRange(AddBusinessEntities(filter, list));
            }
            return lookupLoadingEntities;
        }

        /// <summary>
        /// The loading lists' filters whose lookup is loaded whole, by a load that takes no filter (the Cuaderno lists).
        /// </summary>
        internal static readonly Dictionary<System.Type, System.Func<BusinessResult>> LoadsOfAll = new Dictionary<System.Type, System.Func<BusinessResult>>
        {
            [typeof(Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupMeasureEfficiencyFilter)] = () => new Lanlavik.PV.Core.Third.Farm.Cuaderno.LoadCuadernoService().LoadAllMeasureEfficiencies(),
            [typeof(Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupPreventiveMeasureFilter)] = () => new Lanlavik.PV.Core.Third.Farm.Cuaderno.LoadCuadernoService().LoadAllPreventiveMeasures(),
            [typeof(Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupAutonomousCommunityFilter)] = () => new Lanlavik.PV.Core.Third.Farm.Cuaderno.LoadCuadernoService().LoadAllAutonomousCommunities(),
        };

        /// <summary>
        /// The services whose lookup loads serve the loading lists' filters that the list service does not load (each
        /// loads the entities the client's loading list keeps for that filter).
        /// </summary>
        internal static readonly Dictionary<System.Type, System.Type> LoadServices = new Dictionary<System.Type, System.Type>
        {
            [typeof(Lanlavik.PV.Common.Location.CityFilter)] = typeof(Lanlavik.PV.Core.Location.LoadLocationService),
            [typeof(Lanlavik.PV.Common.Location.CountryFilter)] = typeof(Lanlavik.PV.Core.Location.LoadLocationService),
            [typeof(Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupAdviceModeFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Analysis.SoilAnalysis.LookupAnalysisDataMethodFilter)] = typeof(Lanlavik.PV.Core.Analysis.LoadAnalysisService),
            [typeof(Lanlavik.PV.Common.Action.LookupEfficiencyFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Action.Cuaderno.LookupEffluentTreatmentFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Analysis.LookupElementContentClassFilter)] = typeof(Lanlavik.PV.Core.Analysis.LoadAnalysisService),
            [typeof(Lanlavik.PV.Common.Third.Farm.LookupFarmFilter)] = typeof(Lanlavik.PV.Core.Third.LoadThirdService),
            [typeof(Lanlavik.PV.Common.Third.Farm.LookupFarmGroupFilter)] = typeof(Lanlavik.PV.Core.Third.LoadThirdService),
            [typeof(Lanlavik.PV.Common.Fertilizing.FertiCeiling.LookupFertiCeilingCalculModeFilter)] = typeof(Lanlavik.PV.Core.Fertilizing.LoadFertilizingService),
            [typeof(Lanlavik.PV.Common.Fertilizing.FertiCeiling.LookupFertiCeilingFilter)] = typeof(Lanlavik.PV.Core.Fertilizing.LoadFertilizingService),
            [typeof(Lanlavik.PV.Common.Action.Cuaderno.LookupFertilizerApplicationMethodFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Action.Cuaderno.LookupGoodPracticeFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Harvest.LookupHarvestFilter)] = typeof(Lanlavik.PV.Core.Harvest.LoadHarvestService),
            [typeof(Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Action.LookupHarvestMovementFilter)] = typeof(Lanlavik.PV.Core.Action.InputHarvestMovementService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupIAEKindFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.List.PACList.LookupInterplantingCoverFilter)] = typeof(Lanlavik.PV.Core.List.PACList.LoadPACListService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupIrrigationKindFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Analysis.IrrigationWater.LookupIrrigationWaterAnalysisFilter)] = typeof(Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysisService),
            [typeof(Lanlavik.PV.Common.Parcels.Islet.LookupIsletFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Analysis.Leaf.LookupLeafAnalysisFilter)] = typeof(Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysisService),
            [typeof(Lanlavik.PV.Common.Mileos.LookupMileosTechnicianFilter)] = typeof(Lanlavik.PV.Common.Mileos.LoadMileosService),
            [typeof(Lanlavik.PV.Common.List.Naming.LookupNamingFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupOADFertilizingFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Map.LookupObjectBusinessKindFilter)] = typeof(Lanlavik.PV.Core.Map.LoadMapService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupPACAssociatedPlotSpecificationFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupPACSpecificationFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupPlotFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Action.LookupPlotSurfaceKindFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupPloughingPeriodFilter)] = typeof(Lanlavik.PV.Core.List.PACList.LoadPACListService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupProtectionKindFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupSIECropFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupSIEKindFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Map.Config.SheetCategory.LookupSheetCategoryFilter)] = typeof(Lanlavik.PV.Core.Map.LoadMapService),
            [typeof(Lanlavik.PV.Core.LookupSourceFilter)] = typeof(Lanlavik.PV.Core.Source.LoadSourceService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupSpecificAreaKindFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Map.Spreading.LookupSpreadingUnitFilter)] = typeof(Lanlavik.PV.Core.Map.LoadMapService),
            [typeof(Lanlavik.PV.Common.List.SupplyBatchNumber.LookupSupplyBatchNumberFilter)] = typeof(Lanlavik.PV.Core.List.SupplyBatchNumber.InputSupplyBatchNumberService),
            [typeof(Lanlavik.PV.Common.Supply.LookupSupplyCategoryFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Third.LookupThirdFilter)] = typeof(Lanlavik.PV.Core.Third.LoadThirdService),
            [typeof(Lanlavik.PV.Common.List.TreatmentKind.LookupTreatmentKindFilter)] = typeof(Lanlavik.PV.Core.Supply.LoadSupplyService),
            [typeof(Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter)] = typeof(Lanlavik.PV.Core.Action.LoadActionService),
            [typeof(Lanlavik.PV.Common.Map.ZDH.LookupZDHDensityFilter)] = typeof(Lanlavik.PV.Core.Parcels.LoadParcelsService),
            [typeof(Lanlavik.PV.Common.Location.RegionLevel2Filter)] = typeof(Lanlavik.PV.Core.Location.LoadLocationService),
            [typeof(Lanlavik.PV.Common.UserFilter)] = typeof(Lanlavik.PV.Common.LoadCommonService),
        };

        /// <summary>
        /// The list of the filter, loaded by the service's method that takes a filter of its type (its other
        /// parameters the business result), its violations merged; null when no method takes it.
        /// </summary>
        private static IList LoadList(object loadListService, LookupFilterBase filter, BusinessResult businessResult)
        {
            // Takes the first public instance method whose first parameter type equals the
            // filter's runtime type exactly (a method taking a base filter type does not match)
            // and whose remaining parameters are all out BusinessResult; if several qualify, the
            // first one GetMethods returns is used.
            MethodInfo method = loadListService.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(item =>
            {
                ParameterInfo[] parameters = item.GetParameters();
                return parameters.Length > 0 && parameters[0].ParameterType == filter.GetType()
                    && parameters.Skip(1).All(parameter => parameter.IsOut && parameter.ParameterType.GetElementType() == typeof(BusinessResult));
            });
            if (method == null)
            {
                return null;
            }

            // Out slots start null; MethodInfo.Invoke writes the callee's out values back into
            // this array, which is why the array is read again after the call.
            object[] arguments = new object[method.GetParameters().Length];
            arguments[0] = filter;
            object list = method.Invoke(loadListService, arguments);
            // OfType skips slots left null, so only out results that were actually set get merged.
            foreach (BusinessResult result in arguments.Skip(1).OfType<BusinessResult>())
            {
                businessResult.Merge(result);
            }
            // The method's return value may itself be a BusinessResult wrapping the list, which
            // ListOf unwraps; a return that is not a list becomes null.
            return ListOf(list, businessResult);
        }

        /// <summary>
        /// The list a load gave: its value when it gave a business result (whose violations are merged), else itself.
        /// </summary>
        private static IList ListOf(object loaded, BusinessResult businessResult)
        {
            // Matches BusinessResult and any type derived from it, such as a generic result that
            // carries a Value.
            if (loaded is BusinessResult loadedResult)
            {
                businessResult.Merge(loadedResult);
                // Value is looked up by name on the runtime type, so the wrapped list is reached
                // without knowing its element type; a result type with no Value property leaves
                // null.
                loaded = loaded.GetType().GetProperty("Value")?.GetValue(loaded);
            }
            // Anything that is not an IList, including null, becomes null, which
            // AddBusinessEntities treats as an empty list.
            return loaded as IList;
        }

#pragma warning disable S1133 // Deprecated code should be removed
        /// <summary>
        /// Wraps one filter and its list into a single-element list of entries, so every filter
        /// appears in the output even when nothing was loaded for it.
        /// </summary>
        private static List<LookupLoadingEntity> AddBusinessEntities(LookupFilterBase filter, IList businessEntities)
        {
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            // Example: a null list (no matching method, or a load returning no IList) gives
            // Entities as an empty LookupEntityCollection rather than a null one.
            if (businessEntities != null)
            {
                lookupLoadingEntities.Add(new LookupLoadingEntity()
                {
                    Filter = filter,
                    Entities = new LookupEntityCollection(businessEntities)
                });
            }
            else
            {
                lookupLoadingEntities.Add(new LookupLoadingEntity()
                {
                    Filter = filter,
                    Entities = new LookupEntityCollection()
                });
            }

            return lookupLoadingEntities;
        }
#pragma warning restore S1133 // Deprecated code should be removed

        /// <summary>
        /// Remplir les entités liées selon le genre:
        /// 1 liste foliaire par genre dans le filtre du genre
        /// </summary>
        private static List<LookupLoadingEntity> AddBusinessEntities(LookupFertiListDataFilter filter, Dictionary<FertiListDataKind, LookupFertiListDataCollection> lookupFertiListDatasByKind)
        {
            // Produces one entry per kind in the dictionary, so an empty dictionary yields no
            // entries at all; entries follow the dictionary's key enumeration order.
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            foreach (var fertiListDataKind in lookupFertiListDatasByKind.Keys)
            {
                // Each entry needs its own filter copy: setting the kinds on the shared filter
                // would leave every entry pointing at one object that shows only the last kind.
                var fertiListDataFilter = Data.CloneableManager.DeepCopy(filter);
                // Example: kinds A and B in the dictionary give two entries whose filters carry
                // [A] and [B], each with the collection stored under that kind.
                fertiListDataFilter.FertiListDataKinds = new List<FertiListDataKind>() { fertiListDataKind };
                lookupLoadingEntities.Add(
                    new LookupLoadingEntity()
                    {
                        Filter = fertiListDataFilter,
                        Entities = new LookupEntityCollection(lookupFertiListDatasByKind[fertiListDataKind])
                    });
            }

            return lookupLoadingEntities;
        }

        /// <summary>
        /// Same per-kind split as the fertilizer list data overload, for fertilizer groups: one
        /// deep-copied filter restricted to a single FertiGroupKind per dictionary key.
        /// </summary>
        private static List<LookupLoadingEntity> AddBusinessEntities(LookupFertiGroupFilter filter, Dictionary<FertiGroupKind, LookupFertiGroupCollection> lookupFertiGroupsByKind)
        {
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            foreach (var fertiGroupKind in lookupFertiGroupsByKind.Keys)
            {
                // The deep copy keeps the other filter criteria while giving each entry its own
                // FertiGroupKinds list.
                var fertiGroupFilter = Data.CloneableManager.DeepCopy(filter);
                fertiGroupFilter.FertiGroupKinds = new List<FertiGroupKind>() { fertiGroupKind };
                lookupLoadingEntities.Add(
                    new LookupLoadingEntity()
                    {
                        Filter = fertiGroupFilter,
                        Entities = new LookupEntityCollection(lookupFertiGroupsByKind[fertiGroupKind])
                    });
            }

            return lookupLoadingEntities;
        }
    }
}
