// Stand-in for the maker's framework classes Lanlavik.IC.Core.Web.Wmts.TileMatrixSet, TileMatrix and TileMatrixSetLink:
// the tile matrix sets of WMTS capabilities (a system and its matrices, one a scale, each of tiles of a size from a top
// left corner), and a layer's link to one of them.
using System.Collections.Generic;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Web.Wmts
{
    public class TileMatrixSet
    {
        public string Identifier { get; set; }

        /// <summary>The system of the set, as the capabilities name it (urn:ogc:def:crs:EPSG::3857...).</summary>
        public string SupportedCRS { get; set; }

        /// <summary>The matrices, from the smallest scale (the whole extent in few tiles) to the largest.</summary>
        public List<TileMatrix> TileMatrices { get; set; } = new List<TileMatrix>();
    }

    public class TileMatrix
    {
        public string Identifier { get; set; }

        public double ScaleDenominator { get; set; }

        /// <summary>The top left corner of the matrix, in the set's system.</summary>
        public Point2d TopLeftCorner { get; set; }

        public int TileWidth { get; set; }

        public int TileHeight { get; set; }

        public int MatrixWidth { get; set; }

        public int MatrixHeight { get; set; }
    }

    public class TileMatrixSetLink
    {
        /// <summary>Identifier of the tile matrix set the layer is offered in.</summary>
        public string TileMatrixSet { get; set; }
    }
}
