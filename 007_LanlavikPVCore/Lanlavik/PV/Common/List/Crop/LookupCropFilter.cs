using System;
using Lanlavik.PV.Common.Parcels.Plot;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public CropInfoLevels CropInfoLevels { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool IsUsedSorted { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public AttachmentKind AttachmentKind { get; set; }

        public bool DisplayAllOnList { get; set; }

        /// <summary>Whether a crop added from the lookup shows its visibility read only (set by the import's crop lookup).</summary>
        public bool IsVisibleDisable { get; set; }

        public bool IsFertiPlotCrop { get; set; }


        /// <summary>The crops the lookup does not show (those already chosen elsewhere).</summary>
        public List<Guid> NotDisplayedCropIds { get; set; }

    }
}
