/*
 * Gathers, for a list of supports, everything the margin calculation reads, and stores it in one
 * EconomicData. The loaders run in a fixed order, and later steps take their ids from what earlier
 * steps stored. Supports come first and give the farm, harvest year and farm group ids. Equipment
 * ids come from action rows plus equipment with depreciation, and maintenances come from those
 * equipment. Supply, third, usage, farm group and harvest year data are then requested only for
 * what those steps found. EconomicParams switches off credit-related loading (ExcludedCredit),
 * chooses the harvest price kind and bounds actions by end date. The same file holds
 * FarmGroupLoader, which sums plot surface per harvest year and farm group, and its keyed
 * FarmGroups collection.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class EconomicDataLoader
    {
        /// <summary>
        /// These three fields are overwritten at the start of each LoadData call. The private Load
        /// methods read them instead of taking arguments, so one instance holds the state of only
        /// one load at a time.
        /// </summary>
        private IList<Guid> _supportIds;
        private readonly EconomicItemHierarchy _economicItemHierarchy;
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;

        private EconomicData _economicData;
        private EconomicParams _param;

        public EconomicDataLoader(EconomicItemHierarchy economicItemHierarchy, BusinessResult businessResult, Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
            _economicItemHierarchy = economicItemHierarchy;
        }

        /// <summary>
        /// The order of calls matters. Supports must come before every other step, and Farms before
        /// LoadSupplyPrice. ActionSupports and ActionSupportThirds must come before
        /// LoadOperationPrice. ActionSupportEquipments must come before Equipments, which come
        /// before EquipmentMaintenances. Maintenances must be loaded before supply prices, third
        /// prices, usages, farm groups and harvest years.
        /// </summary>
        public EconomicData LoadData(IList<Guid> supportIds, EconomicParams param)
        {
            _supportIds = supportIds;
            _param = param;
            _economicData = new EconomicData();

            // Every later step gets its farm, harvest year or farm group ids from the loaded
            // supports, so this call must run first.
            LoadSupports();

            LoadFarms();

            LoadActionSupportHarvest();

            LoadHarvestPrice();

            LoadOtherCreditCost();

            LoadActionSupportSupply();

            LoadActionSupport();

            LoadActionSupportThird();

            LoadOperationPrice();

            LoadActionSupportEquipment();

            LoadEquipments();

            LoadEquipmentMaintenances();

            LoadSupplyPrice();

            LoadThirdPrice();
            
            LoadEquipmentUsages();

            LoadFarmGroups();

            LoadHarvestYears();
            
            return _economicData;
        }

        private void LoadSupports()
        {
            var supportLoader = new SupportLoader(_businessResult, _connect);

            _economicData.Supports = supportLoader.Load(_supportIds);
        }

        private void LoadActionSupportHarvest()
        {
            // With ExcludedCredit set, ActionSupportHarvests stays null. LoadHarvestPrice checks
            // for that.
            if (_param.ExcludedCredit)
            {
                return;
            }

            var actionSupportHarvestLoader = new ActionSupportHarvestLoader(_businessResult, _connect, _economicItemHierarchy);

            _economicData.ActionSupportHarvests = actionSupportHarvestLoader.Load(_supportIds, _economicData.Supports);
        }

        private void LoadHarvestPrice()
        {
            if (_param.ExcludedCredit)
            {
                return;
            }

            if (_economicData.ActionSupportHarvests == null)
            {
                return;
            }

            var harvestPriceLoader = new HarvestPriceLoader(_businessResult, _connect);

            // The three id lists are deduplicated separately and passed to one query. The last
            // argument is true only when the chosen price kind is PurchasePrice.
            var harvestIds = _economicData.ActionSupportHarvests.Content.Select(item => item.HarvestId).Distinct().ToList();
            var farmIds = _economicData.ActionSupportHarvests.Content.Select(item => item.Support.FarmId).Distinct().ToList();
            var harvestYearIds = _economicData.ActionSupportHarvests.Content.Select(item => item.Support.HarvestYearId).Distinct().ToList();

            _economicData.HarvestPrices = harvestPriceLoader.Load(harvestIds, harvestYearIds, farmIds, _param.HarvestPriceKind == HarvestPriceKind.PurchasePrice);
        }

        private void LoadOtherCreditCost()
        {
            var otherCreditCostLoader = new OtherCreditCostLoader(_businessResult, _connect, _economicItemHierarchy);

            var farmIds = new HashSet<Guid>(_economicData.Supports.Content.Select(item => item.FarmId));
            var harvestYearIds = new HashSet<Guid>(_economicData.Supports.Content.Select(item => item.HarvestYearId));
            // Null means no calculated economic item is ignored. With ExcludedCredit set, the
            // direct children of the Action calculated item are excluded; deeper descendants are
            // not collected.
            HashSet<Guid> ignoredCalculatedEconomicItemIds = null;
            if (_param.ExcludedCredit)
            {
                ignoredCalculatedEconomicItemIds = new HashSet<Guid>();
                foreach (var operationItem in _economicItemHierarchy.Get(CalculatedEconomicKind.Action).Children)
                {
                    ignoredCalculatedEconomicItemIds.Add(operationItem.Id);
                }
            }

            _economicData.OtherCreditCosts = otherCreditCostLoader.Load(farmIds, harvestYearIds, ignoredCalculatedEconomicItemIds, _param.EndDate);
        }

        private void LoadSupplyPrice()
        {
            // Supply ids are grouped per FarmYear. For action rows the key uses the support farm's
            // PurchaseFarmId, not the farm itself, which is why Farms must already be loaded. For
            // example, a supply used on a support of farm F in year Y goes under (F's purchase
            // farm, Y).
            var farmYearSupplyIds = new Dictionary<SupplyPriceLoader.FarmYear, HashSet<Guid>>();
            if (_economicData.ActionSupportSupplys != null)
            {
                // Tous les supplies de action_supply liés à au support
                foreach (var actionSupportSupply in _economicData.ActionSupportSupplys.Content)
                {
                    var farm = _economicData.Farms.Get(actionSupportSupply.Support.FarmId);
                    var farmYear = new SupplyPriceLoader.FarmYear(farm.PurchaseFarmId, actionSupportSupply.Support.HarvestYearId);
                    if (!farmYearSupplyIds.TryGetValue(farmYear, out var supplyIds))
                    {
                        supplyIds = new HashSet<Guid>();
                        farmYearSupplyIds.Add(farmYear, supplyIds);
                    }

                    supplyIds.Add(actionSupportSupply.SupplyId);
                }
            }

            // Maintenance supplies are added under every farm that EquipmentRepartitions gives for
            // the maintenance's farm group. Here the key uses that farm id directly, with no
            // purchase farm lookup. EquipmentMaintenances must already be set, so this must run
            // after LoadEquipmentMaintenances.
            foreach (var equipmentMaintenance in _economicData.EquipmentMaintenances)
            {
                foreach (var farmId in _economicData.EquipmentRepartitions.GetFarmIds(equipmentMaintenance.FarmGroupId))
                {
                    var farmYear = new SupplyPriceLoader.FarmYear(farmId, equipmentMaintenance.HarvestYearId);
                    if (farmYearSupplyIds.TryGetValue(farmYear, out var supplyIds) == false)
                    {
                        supplyIds = new HashSet<Guid>();
                        farmYearSupplyIds.Add(farmYear, supplyIds);
                    }

                    foreach (var eqSupply in equipmentMaintenance.Supplies)
                    {
                        supplyIds.Add(eqSupply.SupplyId);
                    }
                }
            }

            var supplyPriceLoader = new SupplyPriceLoader(_businessResult, _connect);

            _economicData.SupplyPrices = supplyPriceLoader.Load(farmYearSupplyIds);
        }

        private void LoadActionSupportSupply()
        {
            var actionSupportSupplyLoader = new ActionSupportSupplyLoader(_businessResult, _connect, _economicItemHierarchy);

            // All four action loaders are called with withPlanned false, so only status id 1
            // actions are read, and with the same EndDate bound from the parameters.
            _economicData.ActionSupportSupplys = actionSupportSupplyLoader.Load(_supportIds, _economicData.Supports, false, _param.EndDate);
        }

        private void LoadActionSupport()
        {
            var actionSupportLoader = new ActionSupportLoader(_businessResult, _connect);

            _economicData.ActionSupports = actionSupportLoader.Load(_supportIds, _economicData.Supports, false, _param.EndDate);
        }

        private void LoadOperationPrice()
        {
            // The step is skipped only when both sources are null, and OperationPrices then stays
            // null. Either source alone is enough to run the query.
            if (_economicData.ActionSupports == null && _economicData.ActionSupportThirds == null)
            {
                return;
            }

            HashSet<Guid> operationIds = new HashSet<Guid>();
            HashSet<Guid> farmGroupIds = new HashSet<Guid>();
            HashSet<Guid> hyIds = new HashSet<Guid>();
            if (_economicData.ActionSupports != null)
            {
                // Operation, farm group and harvest year ids from both sources are merged into
                // sets. The one query covers both, with no duplicates.
                operationIds.UnionWith(_economicData.ActionSupports.Content.Select(item => item.OperationId));
                farmGroupIds.UnionWith(_economicData.ActionSupports.Content.Select(item => item.Support.FarmGroupId));
                hyIds.UnionWith(_economicData.ActionSupports.Content.Select(item => item.Support.HarvestYearId));
            }

            if (_economicData.ActionSupportThirds != null)
            {
                operationIds.UnionWith(_economicData.ActionSupportThirds.Content.Select(item => item.OperationId));
                farmGroupIds.UnionWith(_economicData.ActionSupportThirds.Content.Select(item => item.Support.FarmGroupId));
                hyIds.UnionWith(_economicData.ActionSupportThirds.Content.Select(item => item.Support.HarvestYearId));
            }

            var operationPriceLoader = new OperationPriceLoader(_businessResult, _connect, _economicItemHierarchy);
            _economicData.OperationPrices = operationPriceLoader.Load(operationIds, hyIds, farmGroupIds);
        }

        private void LoadThirdPrice()
        {
            var thirdIds = new HashSet<Guid>();
            if (_economicData.ActionSupportThirds != null)
            {
                thirdIds.UnionWith(_economicData.ActionSupportThirds.Content.Select(item => item.ThirdId));
            }

            // Third ids also include the farm labor ids used by maintenances. One price query
            // serves both action thirds and maintenance labor.
            thirdIds.UnionWith(_economicData.EquipmentMaintenances.SelectMany(item => item.FarmLabors).Select(item => item.FarmLaborId));

            var thirdPriceLoader = new ThirdPriceLoader(_businessResult, _connect);

            _economicData.ThirdPrices = thirdPriceLoader.Load(thirdIds);
        }

        private void LoadActionSupportThird()
        {
            var actionSupportThirdLoader = new ActionSupportThirdLoader(_businessResult, _connect, _economicItemHierarchy);

            _economicData.ActionSupportThirds = actionSupportThirdLoader.Load(_supportIds, _economicData.Supports, false, _param.EndDate);
        }

        private void LoadActionSupportEquipment()
        {
            var actionSupportEquipmentLoader = new ActionSupportEquipmentLoader(_businessResult, _connect, _economicItemHierarchy);

            _economicData.ActionSupportEquipments = actionSupportEquipmentLoader.Load(_supportIds, _economicData.Supports, false, _param.EndDate);
        }

        private void LoadEquipments()
        {
            var harvestYearIds = new HashSet<Guid>(_economicData.Supports.Content.Select(item => item.HarvestYearId));
            var farmGroupIds = new HashSet<Guid>(_economicData.Supports.Content.Select(item => item.FarmGroupId));

            // Equipment ids come from two places: equipment used on the loaded actions, and
            // equipment that has depreciation in the supports' harvest years and farm groups.
            // Equipment that has depreciation but was never used on an action is still loaded.
            var equipmentIds = new HashSet<Guid>(_economicData.ActionSupportEquipments.Content.Select(item => item.EquipmentId));

            var equipmentLoader = new Lanlavik.PV.Engine.Economic.Equipments.EquipmentLoader(_connect, _businessResult);
            var equipmentWithDepreciationIds = equipmentLoader.GetEquipmentsHavingDepreciation(harvestYearIds, farmGroupIds);
            equipmentIds.UnionWith(equipmentWithDepreciationIds);

            _economicData.Equipments = equipmentLoader.Load(equipmentIds, harvestYearIds);
        }

        private void LoadEquipmentMaintenances()
        {
            // The set holds the equipment ids of the loaded equipment. They are narrowed to
            // realized maintenances in the supports' harvest years before the costs are loaded.
            var equipmentMaintenanceIds = new HashSet<Guid>(_economicData.Equipments.Select(item => item.EquipmentId));
            var harvestYearIds = new HashSet<Guid>(_economicData.Supports.Content.Select(item => item.HarvestYearId));

            var equipmentMaintenanceLoader = new EquipmentMaintenanceLoader(_businessResult, _connect);
            var equipmentMaintenanceIdsInPeriod = equipmentMaintenanceLoader.LoadRealizedEquipmentMaintenanceIds(equipmentMaintenanceIds, harvestYearIds);

            var maintenanceCostLoader = new MaintenanceCostLoader(_connect, _businessResult);
            // Third and supply prices are not loaded by the maintenance cost loader.
            // LoadThirdPrice and LoadSupplyPrice load them afterwards, together with the action
            // data, in one query each.
            maintenanceCostLoader.LoadThirdPrices = false;
            maintenanceCostLoader.LoadSupplyPrices = false;
            maintenanceCostLoader.Load(equipmentMaintenanceIdsInPeriod);

            _economicData.EquipmentRepartitions = maintenanceCostLoader.Repartitions;
            _economicData.EquipmentMaintenances = maintenanceCostLoader.Maintenances;
        }

        private void LoadEquipmentUsages()
        {
            var harvestYearIds = new HashSet<Guid>(_economicData.Supports.Content.Select(item => item.HarvestYearId));

            var equipmentIdsWithSupply = new HashSet<Guid>();
            // Usages are requested only for equipment with a non-zero PurchaseDepreciation or with
            // at least one loaded maintenance.
            equipmentIdsWithSupply.UnionWith(_economicData.Equipments.Where(item => item.PurchaseDepreciation != 0).Select(item => item.EquipmentId));
            equipmentIdsWithSupply.UnionWith(_economicData.EquipmentMaintenances.Select(item => item.EquipmentId));

            var equipmentUsageLoader = new EquipmentUsageLoader(_connect, _businessResult);

            _economicData.EquipmentUsages = equipmentUsageLoader.Load(harvestYearIds, equipmentIdsWithSupply);
        }

        private void LoadFarms()
        {
            var farmLoader = new Lanlavik.PV.Engine.Economic.Utility.FarmLoader(_businessResult, _connect);
            _economicData.Farms = farmLoader.GetFarms(_economicData.Supports.Content.Select(item => item.FarmId).Distinct().ToList());
        }

        private void LoadFarmGroups()
        {
            var harvestYearIds = new HashSet<Guid>();
            var farmGroupIds = new HashSet<Guid>();
            // Ids are filled only when some equipment depreciates or some maintenance has a
            // depreciation year count. Otherwise empty sets are passed, and FarmGroupLoader
            // returns an empty collection without querying.
            if (_economicData.Equipments.Any(item => item.PurchaseDepreciation != 0)
                || _economicData.EquipmentMaintenances.Any(item => item.DepreciationHarvestYearCount != null))
            {
                harvestYearIds.UnionWith(_economicData.Supports.Content.Select(item => item.HarvestYearId));
                farmGroupIds.UnionWith(_economicData.Supports.Content.Select(item => item.FarmGroupId));
            }

            var farmGrpLoader = new FarmGroupLoader(_connect, _businessResult);
            _economicData.FarmGroups = farmGrpLoader.Load(harvestYearIds, farmGroupIds);
        }

        private void LoadHarvestYears()
        {
            // All returns true on an empty collection, so HarvestYears also stays null when no
            // maintenances were loaded.
            if (_economicData.EquipmentMaintenances.All(item => item.DepreciationHarvestYearCount == null))
            {
                // on n'a pas besoin des cultures si on n'a pas de dépreciation
                return;
            }

            var hyLoader = new Lanlavik.PV.Engine.Economic.Utility.HarvestYearLoader(_businessResult, _connect);
            _economicData.HarvestYears = hyLoader.GetHarvestYears();
        }
    }

    /// <summary>
    /// Holder filled by LoadData. A member left null means its step was skipped.
    /// ActionSupportHarvests and HarvestPrices are skipped under ExcludedCredit, OperationPrices
    /// when there are no action or third rows, and HarvestYears when no maintenance carries a
    /// depreciation year count.
    /// </summary>
    internal class EconomicData
    {
        public ActionSupportHarvests ActionSupportHarvests { get; set; }
        public Supports Supports { get; set; }
        public HarvestPrices HarvestPrices { get; set; }
        public OtherCreditCosts OtherCreditCosts { get; set; }
        public ActionSupportSupplys ActionSupportSupplys { get; set; }
        public SupplyPrices SupplyPrices { get; set; }
        public ActionSupports ActionSupports { get; set; }
        public OperationPrices OperationPrices { get; set; }
        public ActionSupportThirds ActionSupportThirds { get; set; }
        public ThirdPrices ThirdPrices { get; set; }
        public ActionSupportEquipments ActionSupportEquipments { get; set; }
        public Lanlavik.PV.Engine.Economic.Equipments.Equipments Equipments { get; set; }
        public EquipmentRepartitions EquipmentRepartitions { get; set; }
        public EquipmentMaintenances EquipmentMaintenances { get; set; }
        public Dictionary<Lanlavik.PV.Common.HarvestYearIdEquipmentId, EquipmentCost> EquipmentCosts { get; set; }
        public Lanlavik.PV.Engine.Economic.Utility.HarvestYears HarvestYears { get; set; }
        public EquipmentPrices EquipmentPrices { get; set; }
        public EquipmentUsages EquipmentUsages { get; set; }
        public Lanlavik.PV.Engine.Economic.Utility.Farms Farms { get; set; }
        public FarmGroups FarmGroups { get; set; }
    }

    /// <summary>
    /// Reads the total plot surface per harvest year and farm group for the current domain. Only
    /// plots whose kind id is 1, 2 or 4 are counted.
    /// </summary>
    public class FarmGroupLoader
    {
        public Connect Conn { get; set; }
        public BusinessResult Br { get; set; }

        public FarmGroupLoader(Connect conn, BusinessResult br)
        {
            this.Conn = conn;
            this.Br = br;
        }

        /// <summary>
        /// Returns an empty collection without querying if either id set is empty. The SQL groups
        /// by harvest year and farm group, so each pair comes back at most once, which fits the
        /// unique key in FarmGroups.
        /// </summary>
        public FarmGroups Load(IReadOnlyCollection<Guid> harvestYearIds, IReadOnlyCollection<Guid> farmGroupIds)
        {
            var result = new FarmGroups();
            if (harvestYearIds.Count == 0 || farmGroupIds.Count == 0)
            {
                return result;
            }

            var query = @"
SELECT PV.Plot.HarvestYearId, PV.Farm.FarmGroupId, SUM(PV.Plot.Surface) AS TotalSurface
FROM PV.Farm
   INNER JOIN PV.Plot ON PV.Farm.DomainId = PV.Plot.DomainId AND PV.Farm.FarmId = PV.Plot.FarmId
WHERE
   PV.Farm.DomainId = @DomainId
   AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
   AND PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
   AND PV.Plot.PVPlotKindId in (1, 2, 4)
GROUP BY PV.Plot.HarvestYearId, PV.Farm.FarmGroupId
";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
            using (var command = dataAccessSession.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new FarmGroup();
                        item.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                        item.FarmGroupId = reader.GetGuidValue("FarmGroupId");
                        // A missing sum is read as 0.
                        item.PlotTotalSurface = reader.GetValue<decimal>("TotalSurface", 0);
                        result.Add(item);
                    }
                }
                // The session is completed only when no error was recorded in the shared
                // BusinessResult during the read.
                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Keyed by the pair (harvest year id, farm group id). Tuple compares its items by value, so a
    /// lookup with the same two Guids finds the entry.
    /// </summary>
    public class FarmGroups
    {
        private readonly Dictionary<Tuple<Guid, Guid>, FarmGroup> _items;

        public FarmGroups()
        {
            _items = new Dictionary<Tuple<Guid, Guid>, FarmGroup>();
        }

        public void Add(FarmGroup item)
        {
            // Dictionary.Add throws on a duplicate pair. It relies on the grouped query returning
            // each pair only once.
            _items.Add(Tuple.Create(item.HarvestYearId, item.FarmGroupId), item);
        }

        /// <summary>
        /// Returns null when the pair was not loaded, including every lookup after LoadFarmGroups
        /// passed empty sets.
        /// </summary>
        public FarmGroup Get(Guid hyId, Guid farmGroupId)
        {
            _items.TryGetValue(Tuple.Create(hyId, farmGroupId), out var result);
            return result;
        }

        public IEnumerable<FarmGroup> Content => _items.Values;
    }

    public class FarmGroup
    {
        public Guid HarvestYearId { get; set; }

        public Guid FarmGroupId { get; set; }

        public decimal PlotTotalSurface { get; set; }
    }
}
