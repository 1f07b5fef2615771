using System;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>The value of a characteristic on a harvest movement (PV.Movement_Characteristic): text, or the item id of a Quality kind.</summary>
    public class CharacteristicValue
    {
        public CharacteristicValue()
        {
        }

        /// <summary>The value of a characteristic on a movement, not given yet.</summary>
        public CharacteristicValue(Guid characteristicId, Guid movementId)
        {
            CharacteristicId = characteristicId;
            MovementId = movementId;
        }

        /// <summary>A copy of the value (for the movement made from a group).</summary>
        public CharacteristicValue Clone()
        {
            return (CharacteristicValue)MemberwiseClone();
        }

        public Guid CharacteristicId { get; set; }

        public Guid MovementId { get; set; }

        public object Value { get; set; }
    }
}
