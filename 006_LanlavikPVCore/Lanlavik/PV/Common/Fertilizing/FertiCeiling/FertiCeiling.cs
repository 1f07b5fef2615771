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

        /// <summary>1 when the ceiling is set by crop group (an int, as the ceiling DAL reads it).</summary>
        public int IsCropCeiling { get; set; }

        public FertiCeilingCropGroupCollection FertiCeilingCropGroups { get; set; }

        /// <summary>A copy of the ceiling sharing nothing with it (its crop groups are copied too).</summary>
        public FertiCeiling DeepCopy()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }
    }
}
