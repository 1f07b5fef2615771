using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The default filter of the user: harvest year and farms.</summary>
    public class DefaultFilterSettings
    {
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmIds { get; set; } = new List<Guid>();

        public List<Guid> FarmGroupIds { get; set; } = new List<Guid>();
    }
}
