using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the surface lookup: the kinds of surface to list (or the ids to load), and ZNTs by name only.</summary>
    public class LookupSurfaceFilter : LookupFilterBase<Guid>
    {
        public SurfaceKinds SurfaceKinds { get; set; }

        public bool IsOnlyNameDisplayed { get; set; }

        /// <summary>A referential item may be copied into the user's data.</summary>
        public bool CanCreateUserDataFromReferential { get; set; }

        /// <summary>The lookup's filter may be used (the item edited is no national one).</summary>
        public bool IsFilterEnable { get; set; }
    }
}
