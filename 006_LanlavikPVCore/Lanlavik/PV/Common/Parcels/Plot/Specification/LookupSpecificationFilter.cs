using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>Filter of the specification lookups: the farms, farm groups, companies and harvest year the specifications
    /// are loaded for, the plot whose farm's specifications are offered, the ones already affected (left out of the list),
    /// and whether only used or only visible specifications are listed.</summary>
    public class LookupSpecificationFilter : LookupFilterBase<Guid>
    {
        /// <summary>The level of the list of the specifications with their vintages, searched by the text typed.</summary>
        public const LoadingLevel LIST_WITH_MILLESIMES_LOADING_LEVEL = LoadingLevel.List;

        /// <summary>The level of that list already filtered (the specifications of the filter's farms and year).</summary>
        public const LoadingLevel LIST_WITH_MILLESIMES_FILTERED_LOADING_LEVEL = LoadingLevel.FilteredList;

        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid PlotId { get; set; }

        public List<Guid> AffectedIds { get; set; }

        public bool IsSpecificationUsedOnly { get; set; }

        public bool FilterOnFarmPlot { get; set; }

        public bool IsOnlyVisible { get; set; }
    }
}
