/*
 * Declares the streaming calls for intra-plot data: updating a source's content, creating a data
 * source with coverage and loading content. All three take RequestDataIntraPlotParameters. The
 * update answers with a plain ResponseBase, while the other two return a ResponseDataIntraPlot.
 */
using Lanlavik.PV.Common.Map;
using System;
using System.Collections.Generic;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using System.Runtime.InteropServices;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service IntraPlotStreamingService
    /// </summary>
    public interface IIntraPlotStreamingService
    {
        ResponseBase UpdateIntraPlotSourceContent(RequestDataIntraPlotParameters parameters);

        ResponseDataIntraPlot CreateDataSourceWithCoverage(RequestDataIntraPlotParameters parameters);

        ResponseDataIntraPlot LoadContent(RequestDataIntraPlotParameters intraParam);
    }
}
