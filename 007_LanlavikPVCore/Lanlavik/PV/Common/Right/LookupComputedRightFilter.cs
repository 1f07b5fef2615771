using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupComputedRightFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>The document kind whose computed rights are shown (null: the rights of no document kind).</summary>
        public int? DocumentKindId { get; set; }
    }
}
