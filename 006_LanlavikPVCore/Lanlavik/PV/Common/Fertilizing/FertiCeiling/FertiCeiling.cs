using System;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>A fertilization ceiling of a specification: how it is calculated and its crop groups.</summary>
    public class FertiCeiling
    {
        public Guid Id { get; set; }

        public Guid SpecificationId { get; set; }

        public string Name { get; set; }

        public int? FertiCeilingCalculModeId { get; set; }

        public short IsPastureReturnIncluded { get; set; }

        /// <summary>1 when the ceiling is set by crop group.</summary>
        public short IsCropCeiling { get; set; }

        public FertiCeilingCropGroupCollection FertiCeilingCropGroups { get; set; }
    }
}
