using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A PAC specification as the lookup lists show it.</summary>
    public class LookupPACSpecification
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>The short name the lookup lists show.</summary>
        public string ShortName { get; set; }
    }
}
