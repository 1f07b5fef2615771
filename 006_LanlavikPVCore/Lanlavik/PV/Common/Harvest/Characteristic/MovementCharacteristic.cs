using System.Collections.Generic;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Common.Harvest.Characteristic
{
    /// <summary>A characteristic that applies to a harvest movement (by its botanical species), with the settings of its kind and the movement's value (null when none).</summary>
    public class MovementCharacteristic : CharacteristicValue
    {
        public string Name { get; set; }

        public CharacteristicKind Kind { get; set; }

        public string UnitName { get; set; }

        public bool IsVisible { get; set; }

        public short? MaxLength { get; set; }

        public short? IntegerNumber { get; set; }

        public short? DecimalNumber { get; set; }

        public List<ItemListVariable> ItemLists { get; set; }
    }
}
