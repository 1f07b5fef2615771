using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>The families of targets shown (none: every target).</summary>
        public TargetKinds Families { get; set; }

        /// <summary>The target kind of the target being edited (0 when none): a name typed is looked for in that kind.</summary>
        public int CurrentTargetKindId { get; set; }

        /// <summary>The targets already chosen.</summary>
        public HashSet<Guid> SelectedLookupTargetIds { get; set; }


    }
}
