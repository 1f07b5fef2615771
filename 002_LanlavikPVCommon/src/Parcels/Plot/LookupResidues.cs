using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A fate of the previous crop's residues (PV_System.Residues) as a lookup lists it; its code is what the fertilizing engine reads.</summary>
    public class LookupResidues
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>The function that must be granted for the fate to be offered; null when none.</summary>
        public int? FunctionalRightId { get; set; }
    }
}
