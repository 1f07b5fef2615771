using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The parts of a default filter a change touches (flags): the screens reload, or keep their map position,
    /// as the parts changed say.</summary>
    [Flags]
    public enum ChangedFilters
    {
        None = 0,

        /// <summary>The harvest year.</summary>
        HarvestYear = 1,

        /// <summary>The farms (their groups and companies with them).</summary>
        Farms = 2,

        /// <summary>The departments the farms are shown in.</summary>
        Departments = 4,

        /// <summary>The order the lists are sorted in.</summary>
        Sort = 8,

        /// <summary>The harvest years (of a module's own filter).</summary>
        HarvestYearIds = HarvestYear,
        // The default filter module's names: the harvest year, the farms; the farm groups and the companies, changed on
        // their own (the next free bits).
        HarvestYearId = HarvestYear,
        FarmIds = Farms,
        FarmGroupIds = 16,
        CompanyIds = 32,

        // The default filter settings module's names of the parts (its properties): the harvest year, and the farms, their
        // groups and companies, which are one part.
    }
}
