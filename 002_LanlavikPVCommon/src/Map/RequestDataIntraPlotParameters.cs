using System;
using System.IO;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Request of the intra-plot streaming service: the data source (id, category, name, date), the plots it
    /// covers and the content or coverage streamed with it.</summary>
    public class RequestDataIntraPlotParameters
    {
        public Guid Id { get; set; }

        public Guid IntraPlotCategoryId { get; set; }

        public string Name { get; set; }

        public DateTime? SourceDate { get; set; }

        public PlotFilter PlotFilter { get; set; }

        public Stream Stream { get; set; }
    }
}
