using System;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>Filter of the average livestocks; SourceHarvestYearId names the year they are copied from.</summary>
    public class AverageLivestockFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public AverageLivestockInfoLevel AverageLivestockInfoLevel { get; set; }

        public Guid? SourceHarvestYearId { get; set; }
    }
}
