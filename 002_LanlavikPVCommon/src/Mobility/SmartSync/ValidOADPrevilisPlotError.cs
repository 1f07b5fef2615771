using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Diagnosis errors of one plot (id as "B"-formatted text).</summary>
    public class ValidOADPrevilisPlotError
    {
        public string PlotId { get; set; }

        public HashSet<string> Errors { get; set; }
    }
}
