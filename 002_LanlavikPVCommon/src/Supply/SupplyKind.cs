using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A kind of supply of the referential (PV_System.SupplyKind), as the devices sync it.</summary>
    public class SupplyKind
    {
        public int Id { get; set; }

        public int SupplyCategoryId { get; set; }

        public int? SupplyFertilizerKindId { get; set; }

        /// <summary>Unit of the component data (contents) of the supplies of this kind.</summary>
        public Guid? ComponentDataUnitId { get; set; }

        public Guid ImageId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
