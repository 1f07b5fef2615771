// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wmts.WmtsHelper: which tile matrix set of a WMTS layer a
// map takes, and whether a set is in web Mercator.
using System.Linq;

namespace Lanlavik.IC.Core.Web.Wmts
{
    public static class WmtsHelper
    {
        /// <summary>Whether the set is in web Mercator (EPSG:3857, or its old code 900913).</summary>
        public static bool IsWebMercatorCrs(TileMatrixSet tileMatrixSet)
        {
            string srs = WfsNormalize(tileMatrixSet?.SupportedCRS);
            return srs == "EPSG:3857" || srs == "EPSG:900913" || srs == "EPSG:102100";
        }

        /// <summary>
        /// The index (in the layer's links) of the set to take: the first in the system wanted (EPSG:nnnn; null: none
        /// wanted), else the first in web Mercator, else the first the capabilities hold; -1 when the layer links none.
        /// </summary>
        public static int ChooseTileMatrixSet(Capabilities capabilities, Layer layer, string srsId)
        {
            var links = layer.TileMatrixSetLinks;
            TileMatrixSet Set(TileMatrixSetLink link) => capabilities.Contents.TileMatrixSets.FirstOrDefault(item => item.Identifier == link.TileMatrixSet);
            int index = srsId == null ? -1 : links.FindIndex(link => Set(link) != null && WfsNormalize(Set(link).SupportedCRS) == srsId);
            if (index < 0)
                index = links.FindIndex(link => Set(link) != null && IsWebMercatorCrs(Set(link)));
            if (index < 0)
                index = links.FindIndex(link => Set(link) != null);
            return index;
        }

        private static string WfsNormalize(string srs) => srs == null ? null : Wfs.WfsClient.NormalizeSrs(srs);
    }
}
