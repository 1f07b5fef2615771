using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Filter of the soil analyses a lookup list offers: those of a farm group; the current harvest year colours
    /// their labels.</summary>
    public class LookupSoilAnalysisFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Guid FarmGroupId { get; set; }

        public Guid CurrentHarvestYearId { get; set; }
    }
}
