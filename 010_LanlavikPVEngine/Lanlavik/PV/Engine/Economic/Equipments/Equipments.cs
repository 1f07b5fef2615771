using System;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// Equipments per harvest year, found by equipment or by farm group.
    /// </summary>
    public class Equipments : IEnumerable<Equipment>
    {
        private readonly Dictionary<HarvestYearIdEquipmentId, Equipment> _items = new Dictionary<HarvestYearIdEquipmentId, Equipment>();
        private readonly Dictionary<HarvestYearIdFarmGroupId, Dictionary<Guid, Equipment>> _itemsByFarmGroup = new Dictionary<HarvestYearIdFarmGroupId, Dictionary<Guid, Equipment>>();

        /// <summary>Adding the same equipment twice for one harvest year throws.</summary>
        public void Add(Equipment equipment)
        {
            _items.Add(new HarvestYearIdEquipmentId(equipment.HarvestYearId, equipment.EquipmentId), equipment);
            var key = new HarvestYearIdFarmGroupId(equipment.HarvestYearId, equipment.FarmGroupId);
            if (!_itemsByFarmGroup.TryGetValue(key, out var farmGroupItems))
            {
                farmGroupItems = new Dictionary<Guid, Equipment>();
                _itemsByFarmGroup.Add(key, farmGroupItems);
            }

            farmGroupItems.Add(equipment.EquipmentId, equipment);
        }

        /// <summary>The equipment for the harvest year, or null.</summary>
        public Equipment Get(HarvestYearIdEquipmentId id)
        {
            _items.TryGetValue(id, out var equipment);
            return equipment;
        }

        /// <summary>The equipments of the farm group for the harvest year, by equipment id; empty when there are none.</summary>
        public Dictionary<Guid, Equipment> Get(HarvestYearIdFarmGroupId id)
        {
            return _itemsByFarmGroup.TryGetValue(id, out var farmGroupItems) ? farmGroupItems : new Dictionary<Guid, Equipment>();
        }

        public IEnumerator<Equipment> GetEnumerator() => _items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
