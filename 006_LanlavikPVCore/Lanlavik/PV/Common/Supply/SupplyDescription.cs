using System;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Description shared by all supplies: name, kind, units and visibility.</summary>
    public class SupplyDescription
    {
        public string Name { get; set; }

        public int SupplyKindId { get; set; }

        /// <summary>Unit of the supply; Guid.Empty when none is chosen.</summary>
        public Guid UnitId { get; set; }

        /// <summary>Unit the supply is bought in, when it differs from the supply unit.</summary>
        public Guid? PurchaseUnitId { get; set; }

        /// <summary>How many supply units one purchase unit holds.</summary>
        public decimal? PurchaseUnitConversion { get; set; }

        public short IsVisible { get; set; }

        public Guid? ImageId { get; set; }

        /// <summary>Visibility of a supply in the lists (stored in IsVisible).</summary>
        public enum VisibilityKinds { Hidden = 0, Visible = 1 }

        /// <summary>National (referential) id of the supply the user's supply comes from; null when none.</summary>
        public Guid? ReferentialSupplyId { get; set; }

        public string Code { get; set; }

        public string CodeII { get; set; }

        public string Comment { get; set; }

        public short IsLocked { get; set; }

        public short IsMainProduct { get; set; }
    }
}
