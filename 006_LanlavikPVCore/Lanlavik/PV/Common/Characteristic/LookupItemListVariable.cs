using System;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>A list item of a characteristic in a lookup (PV.ItemListVariable).</summary>
    public class LookupItemListVariable
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid CharacteristicId { get; set; }
    }
}
