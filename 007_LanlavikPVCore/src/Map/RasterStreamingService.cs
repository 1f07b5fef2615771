/*
 * Exposes raster tile operations as a service: uploading a file as tiles, loading a raster tile,
 * loading an intra-plot raster tile, and a static helper that computes intra-plot rasters for map
 * objects. Each instance method rejects null parameters, then hands the work to RasterDalService
 * or IntraPlotRasterDalService and returns a response that carries the resulting BusinessResult.
 * The class keeps no state of its own, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Map
{
    public class RasterStreamingService : IRasterStreamingService
    {
        #region IServiceBase Members

        /// <summary>
        /// Add tiles to raster data from file (file is splited into multiple tiles)
        /// </summary>
        /// <param name="parameters"></param>
        public ResponseBase AddRasterTiles(UploadRasterTileParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, "parameters");

            ResponseBase response = new ResponseBase();
            BusinessResult br = null;
            try
            {
                RasterDalService.AddRasterTiles(parameters, out br);
            }
            finally
            {
                // Disposing in finally releases the uploaded stream even when the data layer
                // throws, so callers must not read parameters.Stream after this call.
                parameters.Stream.Dispose();
            }
            // This line is reached only if AddRasterTiles returned normally, so br is whatever
            // that call set; an exception propagates with no response.
            response.Br = br;
            return response;
        }

        public ResponseDataRaster LoadRasterTile(LoadRasterTileParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, "parameters");

            return RasterDalService.LoadRasterTile(parameters);
        }

        public ResponseDataRaster LoadIntraPlotRasterTile(LoadIntraPlotRasterTileParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, "parameters");

            ResponseDataRaster response = new ResponseDataRaster();
            // The BusinessResult is created before the load so the data layer can record
            // violations straight into the object returned to the caller; the last argument is
            // passed as null.
            response.Br = new BusinessResult();
            BusinessResult businessResult = response.Br;
            response.Stream = IntraPlotRasterDalService.LoadRasterTile(parameters, businessResult, null);
            return response;
        }

        /// <summary>
        /// Compute the intra-plot raster tiles for the requested map objects.
        /// </summary>
        /// <param name="mapObjectIds"></param>
        /// <param name="themeVariableId"></param>
        /// <param name="thirdId"></param>
        /// <param name="intraPlotRasters"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void ComputeIntraPlotRasterTile(IList<Guid> mapObjectIds, Guid themeVariableId, Guid thirdId, IList<IntraPlotRaster> intraPlotRasters, Connect connect, BusinessResult businessResult)
        {
            // An empty intraPlotRasters list does nothing; otherwise mapObjectIds must hold at
            // least one id, since index 0 is read.
            foreach (IntraPlotRaster intraPlotRaster in intraPlotRasters)
            {
                List<Guid> intraPlotDataSourceIds = IntraPlotDalService.LoadIntraPlotDataSourceIds(intraPlotRaster, mapObjectIds, businessResult, connect);

                // Only the first map object is used, and only for its SrsId; it is reloaded on
                // every iteration.
                PVMapObject mapObject = MapObjectDalService.LoadMapObject(mapObjectIds[0], connect, businessResult);

                IntraPlotRasterDalService.ComputeRasterAndTile(intraPlotDataSourceIds, mapObject.SrsId, themeVariableId, thirdId, intraPlotRaster.IntraPlotRasterId, businessResult, connect);
            }
        }
        #endregion
    }
}
