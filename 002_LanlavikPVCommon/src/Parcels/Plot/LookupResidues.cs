using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A management of crop residues, with the function right that shows it.</summary>
    public class LookupResidues
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public int? FunctionalRightId { get; set; }

        public string Name { get; set; }
    }
}
