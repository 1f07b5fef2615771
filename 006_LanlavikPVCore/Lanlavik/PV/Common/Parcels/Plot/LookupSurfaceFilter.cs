using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the surface lookup: the kinds of surface to list (or the ids to load), and ZNTs by name only.</summary>
    public class LookupSurfaceFilter : LookupFilterBase<Guid>
    {
        public SurfaceKinds SurfaceKinds { get; set; }

        public bool IsOnlyNameDisplayed { get; set; }



        /// <summary>The solid manure SPE surfaces are managed (the plot settings say so).</summary>
        public bool IsSPEManureManaged { get; set; }

        /// <summary>The liquid manure SPE surfaces are managed.</summary>
        public bool IsSPELiquidManureManaged { get; set; }

        /// <summary>The other SPE surfaces are managed.</summary>
        public bool IsSPEOtherManaged { get; set; }

        /// <summary>The ZNT surfaces along water are managed.</summary>
        public bool IsZntAquaManaged { get; set; }

        /// <summary>The ZNT surfaces along dwellings are managed.</summary>
        public bool IsZntResidentManaged { get; set; }
    }
}
