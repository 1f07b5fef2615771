using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.SIE
{
    /// <summary>Filter of the SIE objects.</summary>
    public class SIEFilter : FilterBase
    {
        public List<Guid> IsletIds { get; set; }

        public List<int> SIEKindIds { get; set; }

        public List<int> IAEKindIds { get; set; }

        public Guid? SheetId { get; set; }
    }
}
