using System;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>A farm covered by an export (a row of PV.ExportHistory_Farm).</summary>
    public class ExportHistoryFarm
    {
        public Guid ExportHistoryId { get; set; }

        public Guid FarmId { get; set; }
    }
}
