using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupPACCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid? HarvestYearId { get; set; }

        public bool? SecondaryPACCropOnly { get; set; }

        public bool InterPlantingCropOnly { get; set; }

        public bool UsedInPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }
    }
}
