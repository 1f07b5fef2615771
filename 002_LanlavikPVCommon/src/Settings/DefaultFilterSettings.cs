using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The default filter of the user: harvest year and farms.</summary>
    public class DefaultFilterSettings
    {
        /// <summary>Id of the harvest year; Guid.Empty for none.</summary>
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmIds { get; set; } = new List<Guid>();

        public List<Guid> FarmGroupIds { get; set; } = new List<Guid>();

        public bool HaveFarms
        {
            get { return FarmIds != null && FarmIds.Count > 0; }
        }
    }
}
