using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What a fertilization method (and its main formula) is looked up by: the element, the ferti crop, the
    /// department of the plot's city and the soil kind (Guid.Empty for methods valid on any soil).</summary>
    public class FertiMainFormulaParameters
    {
        public FertiElements FertiElement { get; set; }

        public Guid? FertiCropId { get; set; }

        /// <summary>Code of the department (RegionLevel2.Code).</summary>
        public string Department { get; set; }

        public Guid? SoilKindId { get; set; }
    }
}
