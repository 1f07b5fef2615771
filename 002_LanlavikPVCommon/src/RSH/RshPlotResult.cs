using System;
using System.Globalization;

namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The RSH of a plot as an RSH API gives it back: the plot id and the value as text, read into a plot id and a
    /// value (both as written by the current culture); empty when either cannot be read.</summary>
    public class RshPlotResult
    {
        public RshPlotResult(string plotId, string rsh)
        {
            if (Guid.TryParse(plotId, out Guid id))
            {
                PlotId = id;
            }
            if (decimal.TryParse(rsh, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value))
            {
                Rsh = value;
            }
        }

        public Guid PlotId { get; }

        public decimal? Rsh { get; }

        public bool IsEmpty => PlotId == Guid.Empty || !Rsh.HasValue;
    }
}
