using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>Equipment prices by equipment and harvest year.</summary>
    public class EquipmentPrices
    {
        private readonly Dictionary<HarvestYearIdEquipmentId, EquipmentPrice> _items = new Dictionary<HarvestYearIdEquipmentId, EquipmentPrice>();

        /// <summary>Replaces an earlier price of the same equipment and year.</summary>
        public void Add(EquipmentPrice price)
        {
            _items[new HarvestYearIdEquipmentId(price.HarvestYearId, price.EquipmentId)] = price;
        }

        /// <summary>The price of the equipment for the harvest year, or null when it has none.</summary>
        public EquipmentPrice Get(Guid equipmentId, Guid harvestYearId)
        {
            _items.TryGetValue(new HarvestYearIdEquipmentId(harvestYearId, equipmentId), out var price);
            return price;
        }

        public IEnumerable<EquipmentPrice> Content => _items.Values;
    }
}
