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

        /// <summary>True when no criterion of the business filter is set: no islet, SIE kind or IAE kind.</summary>
        public bool IsEmpty()
        {
            return (IsletIds == null || IsletIds.Count == 0)
                && (SIEKindIds == null || SIEKindIds.Count == 0)
                && (IAEKindIds == null || IAEKindIds.Count == 0);
        }
    }
}
