using System;

namespace Lanlavik.PV.Common.Action.Generation
{
    /// <summary>A supply given by a summed-up action: the supply, its quantity and unit.</summary>
    public class Supply
    {
        public Supply()
        {
        }

        public Supply(Guid supplyId, decimal quantity, Guid unitId)
        {
            SupplyId = supplyId;
            Quantity = quantity;
            UnitId = unitId;
        }

        public Guid SupplyId { get; set; }

        public decimal Quantity { get; set; }

        public Guid UnitId { get; set; }
    }
}
