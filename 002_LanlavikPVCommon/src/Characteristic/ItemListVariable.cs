using System;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>One item of the list of values of a characteristic of kind List.</summary>
    public class ItemListVariable
    {
        public Guid Id { get; set; }

        public Guid CharacteristicId { get; set; }

        public string Name { get; set; }
    }
}
