using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupOFAGCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid? CropId { get; set; }
    }
}
