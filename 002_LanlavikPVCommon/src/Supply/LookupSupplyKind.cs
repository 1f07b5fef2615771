using System;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A kind of supply as listed in lookups, with the unit its component data (contents) are given in.</summary>
    public class LookupSupplyKind
    {
        public int Id { get; set; }

        public int SupplyCategoryId { get; set; }

        public string Name { get; set; }

        public Guid ImageId { get; set; }

        /// <summary>Address of the kind's default web page.</summary>
        public string DefaultUrl { get; set; }

        /// <summary>Unit of the component data of the supplies of this kind (the supply lookup reads it as a Guid; its
        /// view holds a Guid).</summary>
        public Guid ComponentDataUnitId { get; set; }
    }
}
