using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Filter of the farms.</summary>
    public class FarmFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public FarmInfoLevels FarmInfoLevels { get; set; }

        public FarmFilterSettings FarmFilterSettings { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> SpecificationIds { get; set; }
    }
}
