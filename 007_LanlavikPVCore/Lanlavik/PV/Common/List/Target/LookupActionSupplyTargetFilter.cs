using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupActionSupplyTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Lanlavik.Data.EntityKey>
    {
        public Guid PhytoId { get; set; }

        public List<Guid> CropIds { get; set; }

        /// <summary>The one crop whose targets are asked (Guid.Empty: the targets of no crop).</summary>
        public Guid CropId { get; set; }

        /// <summary>The date of the action: targets withdrawn before it are left out.</summary>
        public DateTime? ActionDate { get; set; }

        /// <summary>The targets the product is not approved for are shown too.</summary>
        public bool DisplayUnapprovedTargets { get; set; }

        /// <summary>The families of targets shown (none: every target).</summary>
        public TargetKinds Families { get; set; }

        /// <summary>The target kind of the target being edited (0 when none).</summary>
        public int CurrentTargetKindId { get; set; }

        /// <summary>Every target is loaded, whatever the crop and product.</summary>
        public bool WithAllTargets { get; set; }

        /// <summary>The targets of every crop are loaded.</summary>
        public bool WithAllCrops { get; set; }

        /// <summary>Tells apart the queries of one screen (compared by reference when the cached queries are matched).</summary>
        public object LookupActionSupplyTargetQueryKey { get; set; }

        /// <summary>The lookup is opened in a modal window.</summary>
        public bool IsOpenInModalMode { get; set; }


    }
}
