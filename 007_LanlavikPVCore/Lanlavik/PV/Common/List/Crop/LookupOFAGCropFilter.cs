using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupOFAGCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid? CropId { get; set; }

        /// <summary>The harvest year whose OFAG crops are shown (null: any).</summary>
        public int? HarvestYear { get; set; }
    }
}
