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

        public string FarmGroupName { get; set; }

        public string PACIdentification { get; set; }

        public string NationalIdentification { get; set; }

        /// <summary>How the search uses the harvest year (or searches names that start with the text).</summary>
        public ContainsOperatorKind ContainsKind { get; set; }

        /// <summary>How the farms found are deleted.</summary>
        public FarmDeleteKind FarmDeleteKind { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> SpecificationIds { get; set; }
    }
}
