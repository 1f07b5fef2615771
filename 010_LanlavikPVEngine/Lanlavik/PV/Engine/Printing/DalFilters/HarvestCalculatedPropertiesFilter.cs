using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for harvest calculated properties within a required harvest year: an optional farm,
    /// harvest and norm crop, and a period made of PeriodKindId with optional start and end dates.
    /// </summary>
    public class HarvestCalculatedPropertiesFilter : PrintingFilterBase
    {
        public DateTime? EndingDate { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? NormCropId { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }

    }
}
