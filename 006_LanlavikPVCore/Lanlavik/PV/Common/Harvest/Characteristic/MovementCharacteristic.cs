using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest.Characteristic
{
    /// <summary>A characteristic of a harvest movement as an invoice line shows it: its definition and the movement's value.</summary>
    public class MovementCharacteristic
    {
        public Guid CharacteristicId { get; set; }

        public Guid MovementId { get; set; }

        public string Name { get; set; }

        public Lanlavik.PV.Common.Characteristic.CharacteristicKind Kind { get; set; }

        public short? MaxLength { get; set; }

        public short? IntegerNumber { get; set; }

        public short? DecimalNumber { get; set; }

        public string UnitName { get; set; }

        public bool IsVisible { get; set; }

        public List<Lanlavik.PV.Common.Characteristic.ItemListVariable> ItemLists { get; set; }

        /// <summary>A quality's id (Guid) or the text entered.</summary>
        public object Value { get; set; }
    }
}
