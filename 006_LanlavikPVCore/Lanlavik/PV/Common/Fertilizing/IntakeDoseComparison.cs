using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>For one plot, the doses brought compared with the doses the fertilization plan gives before intake.</summary>
    public class IntakeDoseComparison
    {
        public Guid PlotId { get; set; }

        /// <summary>Dose before intake of each element (fertilization plan result).</summary>
        public FertiElementValueCollection DosesBeforeIntakes { get; set; }

        /// <summary>Doses brought by the actions.</summary>
        public IntakeDoseCollection IntakeDoses { get; set; }
    }
}
