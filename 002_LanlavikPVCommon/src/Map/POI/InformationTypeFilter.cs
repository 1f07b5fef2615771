using System;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.POI
{
    /// <summary>Filter of the types of pieces of information.</summary>
    public class InformationTypeFilter : FilterBase
    {
        /// <summary>The one type to take (none: every type of the domain).</summary>
        public Guid? Id { get; set; }
    }
}
