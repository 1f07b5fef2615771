using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.PrintingZone
{
    /// <summary>Filter of the printing zones: their sheets (and the ids, map objects and farms of the base filter).</summary>
    public class PrintingZoneFilter : FilterBase
    {
        public List<Guid> SheetIds { get; set; }
    }
}
