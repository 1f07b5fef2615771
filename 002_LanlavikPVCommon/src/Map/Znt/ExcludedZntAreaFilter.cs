using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>Filter of the areas excluded by a ZNT.</summary>
    public class ExcludedZntAreaFilter : FilterBase
    {
        public List<Guid> PlotIds { get; set; }

        public List<Guid> ZntKindIds { get; set; }
    }
}
