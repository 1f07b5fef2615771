using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The default filter of the user: harvest year, farms, farm groups and companies.</summary>
    public class DefaultFilterSettings
    {
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmIds { get; set; } = new List<Guid>();

        public List<Guid> FarmGroupIds { get; set; } = new List<Guid>();

        public List<Guid> CompanyIds { get; set; } = new List<Guid>();
    }
}
