using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A category of supplies as a lookup lists it, with its kinds.</summary>
    public class LookupSupplyCategory
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<LookupSupplyKind> SupplyKinds { get; set; }
    }
}
