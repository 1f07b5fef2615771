using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>The value of a characteristic on a harvest movement (PV.Movement_Characteristic): a quality's id (Guid) or the text entered.</summary>
    public class CharacteristicValue
    {
        public Guid CharacteristicId { get; set; }

        public Guid MovementId { get; set; }

        public object Value { get; set; }
    }
}
