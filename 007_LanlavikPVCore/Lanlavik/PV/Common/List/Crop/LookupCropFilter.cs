using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object CropInfoLevels { get; set; }

        public bool IsUsedInPlotOnly { get; set; }

        public bool IsUsedInFertiPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool IsUsedSorted { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public object AttachmentKind { get; set; }

        public bool DisplayAllOnList { get; set; }

        public bool IsFertiPlotCrop { get; set; }

        public List<Guid> Ids { get; set; }

        public List<Guid> PlotIds { get; set; }

        public object FertiPlotInfoLevels { get; set; }

        public bool CanCreateUserDataFromReferential { get; set; }

        public object FilterValueMinLength { get; set; }

        public List<Guid> NotDisplayedCropIds { get; set; }

        public object DefaultFilterSettings { get; set; }
    }
}
