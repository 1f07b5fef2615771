using System;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>The value of a characteristic on an entity.</summary>
    public class DataCharacteristic
    {
        public Guid CharacteristicId { get; set; }

        public string Value { get; set; }
    }
}
