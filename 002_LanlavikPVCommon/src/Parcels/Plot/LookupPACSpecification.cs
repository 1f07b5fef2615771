using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A PAC specification as the lookup lists show it.</summary>
    public class LookupPACSpecification
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>The short name the lookup lists show.</summary>
        public string ShortName { get; set; }

        /// <summary>The category of the PAC crops the specification goes with (PV.PACSpecification.PACSpecificationCategoryId).</summary>
        public PACSpecificationCategory PACSpecificationCategory { get; set; }

        /// <summary>The kind of the PAC crops the specification goes with (PV.PACSpecification.PACSpecificationKindId).</summary>
        public Guid? PACSpecificationKindId { get; set; }

        /// <summary>The first harvest year the specification is valid.</summary>
        public int? StartingYear { get; set; }

        /// <summary>The last harvest year the specification is valid (null: still valid).</summary>
        public int? EndingYear { get; set; }
    }
}
