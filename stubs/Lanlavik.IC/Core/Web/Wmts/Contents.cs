// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wmts.Contents: the Contents section of WMTS capabilities.
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Web.Wmts
{
    public class Contents
    {
        public List<Layer> Layers { get; set; } = new List<Layer>();

        public List<TileMatrixSet> TileMatrixSets { get; set; } = new List<TileMatrixSet>();
    }
}
