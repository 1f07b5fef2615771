/*
 * Streaming-side intra-plot operations that wrap data-access calls in response objects. Content
 * updates return only the business result, loads also return the stream, and creating a data
 * source with coverage reads the plots already stored under the same name, creates the source,
 * then clears rasters of the found plots and removes the overlapping ones.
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
    public class IntraPlotStreamingService : ServiceBase, IIntraPlotStreamingService
    {
        public ResponseBase UpdateIntraPlotSourceContent(RequestDataIntraPlotParameters parameters)
        {
            ResponseBase responseBase = new ResponseBase();
            responseBase.Br = IntraPlotDalService.UpdateContent(parameters);
            return responseBase;
        }

        public ResponseDataIntraPlot CreateDataSourceWithCoverage(RequestDataIntraPlotParameters parameters)
        {
            ResponseDataIntraPlot response = new ResponseDataIntraPlot();
            BusinessResult<HashSet<Guid>> hashPlotPreviousResult = IntraPlotDalService.GetPlotIdsInIntraPlotIdByName(parameters.Name);
            response.Br = hashPlotPreviousResult;
            // If the previous plots cannot be read, nothing is created and the response carries the
            // read error.
            if (hashPlotPreviousResult.IsSuccess)
            {
                // Replaces the read result in the response, so from here response.Br reports the
                // creation.
                response.Br = IntraPlotDalService.CreateIntraPlotDataSourceWithCoverage(parameters);
                if (response.Br.IsSuccess)
                {
                    List<Guid>? newPlotIds = IntraPlotDalService.FindPlots(parameters.Id, parameters.PlotFilter, null);
                    response.PlotIds = newPlotIds;

                    if (!newPlotIds.IsNullOrEmpty())
                    {
                        // Rasters tied to the newly found plots are deleted, with the
                        // previous-plots result handed over as the result argument.
                        IntraPlotRasterDalService.DeleteIntraPLotRasterWithTilesFromPlotIds(newPlotIds, hashPlotPreviousResult, null);
                        if (hashPlotPreviousResult.Value.IsNotNullOrEmpty())
                        {
                            // IntersectWith changes the previous set in place: previous {A, B} and
                            // new {B, C} leave {B}, and only B is then removed from the data
                            // source through a new ConnectBase.
                            hashPlotPreviousResult.Value.IntersectWith(newPlotIds);
                            if (hashPlotPreviousResult.Value.IsNotNullOrEmpty())
                            {
                                IntraPlotDalService.DeletePlotsFromIntraPlotDataSource(hashPlotPreviousResult.Value, parameters.Id, hashPlotPreviousResult, new ConnectBase());
                            }
                        }
                    }
                }
            }
            return response;
        }


        public ResponseDataIntraPlot LoadContent(RequestDataIntraPlotParameters intraParam)
        {
            ResponseDataIntraPlot response = new ResponseDataIntraPlot() { Br = new BusinessResult() };
            response.Stream = IntraPlotDalService.LoadContent(intraParam, response.Br, null);

            // HasData stays false when the loaded stream is empty.
            if (response.Stream.Length > 0)
            {
                response.HasData = true;
            }
            return response;
        }
    }
}
