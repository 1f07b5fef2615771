using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>The areas of one plot excluded by untreated zones, the unit the devices synchronise them by.</summary>
    public class PlotExcludedZntAreasSync
    {
        public Guid PlotId { get; set; }

        public List<ExcludedZntAreaSync> Areas { get; set; } = new List<ExcludedZntAreaSync>();
    }
}
