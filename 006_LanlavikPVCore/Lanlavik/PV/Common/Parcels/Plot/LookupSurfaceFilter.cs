using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the surface lookup: the kinds of surface to list (or the ids to load), and ZNTs by name only.</summary>
    public class LookupSurfaceFilter : LookupFilterBase<Guid>
    {
        public SurfaceKinds SurfaceKinds { get; set; }

        public bool IsOnlyNameDisplayed { get; set; }
    

        /// <summary>The untreated zones near water are managed (their surfaces are listed).</summary>
        public bool IsZntAquaManaged { get; set; }

        /// <summary>The untreated zones near homes are managed (their surfaces are listed).</summary>
        public bool IsZntResidentManaged { get; set; }
    }
}
