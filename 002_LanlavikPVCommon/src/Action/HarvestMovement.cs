using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A movement of a harvest (delivery) made by an action: the harvest, the support, the unit and the third delivered to.</summary>
    public class HarvestMovement
    {
        public Guid Id { get; set; }

        public Guid ActionId { get; set; }

        public Guid HarvestId { get; set; }

        public Guid SupportId { get; set; }

        public string Code { get; set; }

        public Guid? ThirdId { get; set; }

        public Guid UnitId { get; set; }

        /// <summary>Quantity moved, in the unit.</summary>
        public decimal Quantity { get; set; }

        /// <summary>The movement is on an invoice; a duplicated action's movements are not.</summary>
        public bool IsInvoiced { get; set; }

        /// <summary>The values of the characteristics of the movement, in characteristic order.</summary>
        public System.Collections.Generic.List<Lanlavik.PV.Common.Characteristic.CharacteristicValue> CharacteristicValues { get; set; }

        /// <summary>A copy of the movement (its values, and a list of its own of the same characteristic values); the
        /// caller gives the copy its own id.</summary>
        public HarvestMovement Clone()
        {
            var copy = (HarvestMovement)MemberwiseClone();
            if (CharacteristicValues != null)
            {
                copy.CharacteristicValues = new System.Collections.Generic.List<Lanlavik.PV.Common.Characteristic.CharacteristicValue>(CharacteristicValues);
            }
            return copy;
        }
    }
}
