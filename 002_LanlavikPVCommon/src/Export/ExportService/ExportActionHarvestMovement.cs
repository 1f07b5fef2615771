using System;
using System.IO;

namespace Lanlavik.PV.Common.Export.ExportService
{
    /// <summary>The harvest movements of one harvest of an action on a plot, as an export data container.</summary>
    public class ExportActionHarvestMovement
    {
        public Guid PlotId { get; set; }

        public Guid ActionId { get; set; }

        public Guid HarvestId { get; set; }

        public MemoryStream ActionHarvestMovementContainer { get; set; }
    }
}
