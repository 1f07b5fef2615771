// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wmts.Layer: a WMTS layer.
namespace Lanlavik.IC.Core.Web.Wmts
{
    public class Layer
    {
        /// <summary>The ows:Identifier to request the layer by.</summary>
        public string Identifier { get; set; }

        public string Title { get; set; }

        public string Abstract { get; set; }

        /// <summary>The tile matrix sets the layer is offered in.</summary>
        public System.Collections.Generic.List<TileMatrixSetLink> TileMatrixSetLinks { get; set; } = new System.Collections.Generic.List<TileMatrixSetLink>();
    }
}
