/*
 * A lookup entry for a norm crop: a Guid Id, a Name and a Code, a NormCropKinds Kind, and yield
 * and correction values. Every numeric field is nullable, so a missing value is null rather than
 * zero, while NType and PType are plain strings.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupNormCrop
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int? StandardYield { get; set; }

        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public decimal? K { get; set; }

        public decimal? Mg { get; set; }

        public string Code { get; set; }

        public string NType { get; set; }

        public string PType { get; set; }

        public NormCropKinds Kind { get; set; }

        public decimal? CorrectionCoeff { get; set; }

        public int? CorrectionMaxYield { get; set; }
    }
}
