/*
 * Declares the raster streaming contract: AddRasterTiles uploads tiles described by
 * UploadRasterTileParameters and returns only a ResponseBase outcome, while both reads return a
 * ResponseDataRaster.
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
    /// <summary>
    /// Contrat du service RasterStreamingService
    /// </summary>
    public interface IRasterStreamingService
    {
        ResponseBase AddRasterTiles(UploadRasterTileParameters parameters);

        ResponseDataRaster LoadRasterTile(LoadRasterTileParameters parameters);

        /// <summary>
        /// Differs from LoadRasterTile only by its parameter type, so callers can handle both tile
        /// reads the same way.
        /// </summary>
        ResponseDataRaster LoadIntraPlotRasterTile(LoadIntraPlotRasterTileParameters parameters);
    }
}
