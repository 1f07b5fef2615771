using System;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>The value of a characteristic on a harvest movement (PV.Movement_Characteristic): text, or the item id of a Quality kind.</summary>
    public class CharacteristicValue
    {
        public Guid CharacteristicId { get; set; }

        public Guid MovementId { get; set; }

        public object Value { get; set; }
    }
}
