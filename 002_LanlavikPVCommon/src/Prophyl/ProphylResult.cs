using System;

namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>The outcome of the export of one plot; Error holds the error code when it failed.</summary>
    public class ProphylResult
    {
        public Guid PlotId { get; set; }

        public int? Error { get; set; }
    }
}
