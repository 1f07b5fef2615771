using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupNormCrop
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public short IsSpecial { get; set; }

        public short IsSpreadingProhibited { get; set; }

        public string GroupingItemName { get; set; }

        public int? UseCategoryId { get; set; }

        public int? EndingYear { get; set; }

        public bool IsSAU { get; set; }

        public bool IsTO { get; set; }

        public bool IsTA { get; set; }

        public bool IsSFE { get; set; }

        public bool IsSPB { get; set; }

        public int? StandardYield { get; set; }

        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public decimal? K { get; set; }

        public decimal? Mg { get; set; }

        public string NType { get; set; }

        public string PType { get; set; }

        public NormCropKinds Kind { get; set; }

        public decimal? CorrectionCoeff { get; set; }

        public int? CorrectionMaxYield { get; set; }
    }
}
