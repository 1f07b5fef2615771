using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>
    /// What a send of plots to the Mileos service gives back: the plots sent and their actions (the lines of the report
    /// of the messages, which the result's entities name by id), and whether a message stops the plots from being
    /// followed.
    /// </summary>
    public class DiagnosisAndSendDatasResult
    {
        public List<DetailsByPlot> DetailsByPlots { get; set; } = new List<DetailsByPlot>();

        public List<DetailsByAction> DetailsByActions { get; set; } = new List<DetailsByAction>();

        /// <summary>True when an error came back (the send or a plot failed).</summary>
        public bool HasFatalAlerts { get; set; }
    }
}
