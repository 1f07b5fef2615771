using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.IntraPlot
{
    /// <summary>A source of intra-plot data (a raster of variables): its name, date, content, coverage and projection.</summary>
    public class IntraPlotDataSource
    {
        public Guid Id { get; set; }

        public byte[] Content { get; set; }

        public byte[] Coverage { get; set; }

        public DateTime? Date { get; set; }

        public string Name { get; set; }

        public string SrsId { get; set; }

        public List<string> VariableCodes { get; set; }

        public List<Guid> VariableIds { get; set; }
    }
}
