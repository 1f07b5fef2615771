using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The average realized yield of a crop in one harvest year; NaN when the year has none.</summary>
    public class CropYield
    {
        public Guid CropId { get; set; }

        public int HarvestYearYearId { get; set; }

        public double RealizedYield { get; set; }

        public Guid RealizedYieldUnitId { get; set; }
    }
}
