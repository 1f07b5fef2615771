/*
 * Tracks how each equipment's use is split between the farms of its farm group, per harvest year.
 * AddFarmGroup registers farms with equal default shares, together with the equipment. Update
 * stores explicit percentages per equipment, year and farm. SetManagedFarms copies purchase-farm
 * and managed-farm links from a Farms model onto the registered farms. Get then resolves a farm's
 * share: 0 for a managed farm, a summed share for a purchase farm, and otherwise the explicit or
 * default percentage. The link-based rules in Get take effect only after SetManagedFarms has run.
 */
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Utility;
using Newtonsoft.Json;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    public class EquipmentRepartitions
    {
        /// <summary>
        /// Keyed by equipment id across all farm groups. Because registration uses Dictionary.Add,
        /// the same equipment or farm id added in a second call throws ArgumentException.
        /// </summary>
        private readonly Dictionary<Guid, Equipment> _equipments = new Dictionary<Guid, Equipment>();
        private readonly Dictionary<Guid, Farm> _farms = new Dictionary<Guid, Farm>();

        private readonly Dictionary<Guid, List<Farm>> _farmsByFarmgroupId =
            new Dictionary<Guid, List<Farm>>();

        public IEnumerable<Guid> FarmIds => _farms.Keys;

        public void AddFarmGroup(Guid farmGroupId, IList<Guid> farmIds, IList<Guid> equipmentIds)
        {
            foreach (var equipmentId in equipmentIds)
            {
                var equipment = new Equipment(equipmentId);
                _equipments.Add(equipment.EquipmentId, equipment);
            }

            var farmsFarmGroup = new List<Farm>();
            foreach (var farmId in farmIds)
            {
                var farm = new Farm(farmId);
                // Each farm starts with an equal share of its group. For example, 4 farms give
                // 0.25 each. With no farms, the loop never runs, so there is no division by zero.
                farm.DefaultPercentage = 1.0m / farmIds.Count;
                _farms.Add(farm.FarmId, farm);
                farmsFarmGroup.Add(farm);
            }

            // Adding the same farm group id twice throws ArgumentException.
            _farmsByFarmgroupId.Add(farmGroupId, farmsFarmGroup);
        }

        /// <summary>
        /// Throws for an unregistered equipment, but does not check farmId against the registered
        /// farms. The year and farm entries are created on first use, and later calls overwrite the
        /// percentage.
        /// </summary>
        public void Update(Guid farmId, Guid equipmentId, Guid harvestYearId, decimal percentage)
        {
            if (!_equipments.TryGetValue(equipmentId, out var equipment))
            {
                throw new InvalidOperationException("Equipment not found");
            }

            if (!equipment.EquipmentHarvestYearByHarvestYearId.TryGetValue(harvestYearId, out var equipmentHy))
            {
                equipmentHy = new EquipmentHarvestYear(harvestYearId);
                equipment.EquipmentHarvestYearByHarvestYearId.Add(equipmentHy.HarvestYearId, equipmentHy);
            }

            if (!equipmentHy.RepartitionsByFarmId.TryGetValue(farmId, out var repartition))
            {
                repartition = new FarmRepartition(farmId);
                equipmentHy.RepartitionsByFarmId.Add(repartition.FarmId, repartition);
            }

            repartition.Percentage = percentage;
        }

        /// <summary>
        /// Each registered farm is looked up in the given Farms model and relinked within this
        /// repartition only.
        /// </summary>
        public void SetManagedFarms(Farms farms)
        {
            foreach (var farm in _farms.Values)
            {
                var managedFarm = farms.Get(farm.FarmId);

                if (managedFarm.PurchaseFarm != null)
                {
                    // If the purchase farm is not registered here, TryGetValue yields null and the
                    // farm is left unmanaged.
                    _farms.TryGetValue(managedFarm.PurchaseFarm.Id, out var purchaseFarm);
                    farm.PurchaseFarm = purchaseFarm;
                }
                else if (managedFarm.IsPurchaseFarm)
                {
                    foreach (var childFarm in managedFarm.ManagedFarms)
                    {
                        _farms.TryGetValue(childFarm.Id, out var repartFarm);
                        farm.ManagedFarms.Add(repartFarm);
                    }
                }
                else
                {
                    // Clears links from any earlier call for farms that are now neither managed
                    // nor purchasing.
                    farm.PurchaseFarm = null;
                    farm.ManagedFarms.Clear();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown group, and otherwise the farm ids in the order they were
        /// added.
        /// </summary>
        public List<Guid> GetFarmIds(Guid farmGroupId)
        {
            if (!_farmsByFarmgroupId.TryGetValue(farmGroupId, out var farms))
            {
                return null;
            }

            return farms.Select(item => item.FarmId).ToList();
        }

        /// <summary>
        /// Returns null for an unknown equipment or farm.
        /// </summary>
        public decimal? Get(Guid farmId, Guid equipmentId, Guid harvestYearId)
        {
            if (!_equipments.TryGetValue(equipmentId, out var equipment))
            {
                return null;
            }

            if (!_farms.TryGetValue(farmId, out var farm))
            {
                return null;
            }

            // A managed farm's share is reported through its purchase farm instead, so it is
            // reported as 0 here.
            if (farm.IsManagedFarm)
            {
                return 0;
            }

            // equipmentHy stays null when Update was never called for this equipment and year. In
            // that case every farm uses its default.
            equipment.EquipmentHarvestYearByHarvestYearId.TryGetValue(harvestYearId, out var equipmentHy);
            if (farm.IsPurchaseFarm)
            {
                decimal percentage = 0;
                // Adds, for each farm from farm.Yield() and the managed farms, its explicit
                // percentage for the year or else its default. For example, managed farms with an
                // explicit 0.5 and no entry at a default of 0.25 contribute 0.75.
                foreach (var f in farm.Yield().Concat(farm.ManagedFarms))
                {
                    if (equipmentHy == null || !equipmentHy.RepartitionsByFarmId.TryGetValue(f.FarmId, out var repartition))
                    {
                        percentage += f.DefaultPercentage;
                    }
                    else
                    {
                        percentage += repartition.Percentage;
                    }
                }

                return percentage;
            }

            if (equipmentHy == null)
            {
                return farm.DefaultPercentage;
            }

            if (!equipmentHy.RepartitionsByFarmId.TryGetValue(farmId, out var repart))
            {
                return farm.DefaultPercentage;
            }

            return repart.Percentage;
        }

        /// <summary>
        /// Explicit percentage for one farm, stored under one equipment and harvest year.
        /// </summary>
        private class FarmRepartition
        {
            public Guid FarmId { get; private set; }
            public decimal Percentage { get; set; }

            public FarmRepartition(Guid farmId)
            {
                FarmId = farmId;
            }
        }

        /// <summary>
        /// Explicit percentages for one equipment in one harvest year, keyed by farm id.
        /// </summary>
        private class EquipmentHarvestYear
        {
            public Guid HarvestYearId { get; private set; }
            public Dictionary<Guid, FarmRepartition> RepartitionsByFarmId { get; private set; }

            public EquipmentHarvestYear(Guid harvestYearId)
            {
                HarvestYearId = harvestYearId;
                RepartitionsByFarmId = new Dictionary<Guid, FarmRepartition>();
            }
        }

        private class Equipment
        {
            public Guid EquipmentId { get; private set; }
            public Dictionary<Guid, EquipmentHarvestYear> EquipmentHarvestYearByHarvestYearId { get; private set; }

            public Equipment(Guid equipmentId)
            {
                EquipmentId = equipmentId;
                EquipmentHarvestYearByHarvestYearId = new Dictionary<Guid, EquipmentHarvestYear>();
            }
        }

        /// <summary>
        /// PurchaseFarm and ManagedFarms are set only by SetManagedFarms. The two flags below are
        /// derived from them.
        /// </summary>
        private class Farm
        {
            public Guid FarmId { get; private set; }
            public decimal DefaultPercentage { get; set; }
            public List<Farm> ManagedFarms { get; private set; }

            public Farm PurchaseFarm { get; set; }

            public bool IsManagedFarm => PurchaseFarm != null;

            public bool IsPurchaseFarm => ManagedFarms.Count > 0;

            public Farm(Guid farmId)
            {
                FarmId = farmId;
                ManagedFarms = new List<Farm>();
            }
        }
    }
}
