using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>
    /// The value of a characteristic on an entity (a farm, a plot, a spreading unit), with the settings of the
    /// characteristic's kind: a decimal (Numeric), a date (Date), a bool (Boolean), an item id (List) or a text; null when none.
    /// </summary>
    public class DataCharacteristic
    {
        public Guid CharacteristicId { get; set; }

        /// <summary>Id of the entity the value belongs to.</summary>
        public Guid DataId { get; set; }

        public object Value { get; set; }

        public string Name { get; set; }

        public CharacteristicKind Kind { get; set; }

        public string UnitName { get; set; }

        public short? IntegerNumber { get; set; }

        public short? DecimalNumber { get; set; }

        public short? MaxLength { get; set; }

        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public bool IsVisible { get; set; }

        public bool IsVisibleInMaster { get; set; }

        /// <summary>The items a value of a characteristic of kind List is chosen among.</summary>
        public List<ItemListVariable> ItemLists { get; set; } = new List<ItemListVariable>();

        /// <summary>A copy of the value, with a list of items of its own (the items themselves are shared).</summary>
        public DataCharacteristic Clone()
        {
            var clone = (DataCharacteristic)MemberwiseClone();
            clone.ItemLists = ItemLists == null ? null : new List<ItemListVariable>(ItemLists);
            return clone;
        }
    }
}
