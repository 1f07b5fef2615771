using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class LookupAllCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    

        /// <summary>The crops left out of the list (chosen already).</summary>
        public List<Guid?> NotDisplayedCropIds { get; set; }
    }
}
