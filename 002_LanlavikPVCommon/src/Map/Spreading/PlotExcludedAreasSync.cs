using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The excluded areas of one plot, the unit the devices synchronise them by.</summary>
    public class PlotExcludedAreasSync
    {
        public Guid PlotId { get; set; }

        public List<ExcludedAreaSync> Areas { get; set; } = new List<ExcludedAreaSync>();
    }
}
