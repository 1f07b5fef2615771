using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>Filter of the specifications: the ones asked for, how much to load and the user's default filter (its
    /// farms and harvest year).</summary>
    public class SpecificationFilter
    {
        public HashSet<Guid> Ids { get; set; }

        public LoadingLevel LoadingLevel { get; set; }

        public DefaultFilterSettings DefaultFilterSettings { get; set; }
    }
}
