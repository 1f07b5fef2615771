using System;
using System.Collections.Generic;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Answer of the intra-plot streaming service: the content read (and whether there is any), the plots the
    /// new data source covers, and the violations met.</summary>
    public class ResponseDataIntraPlot : ResponseBase
    {
        public bool HasData { get; set; }

        public List<Guid> PlotIds { get; set; }
    }
}
