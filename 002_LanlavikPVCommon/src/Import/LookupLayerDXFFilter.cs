using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the DXF layer lookup of the import: the layers the file holds, and the geometry kinds the imported
    /// concept accepts (a layer keeps only those; at the naming level every layer is kept as it is).</summary>
    public class LookupLayerDXFFilter
    {
        public LoadingLevel LoadingLevel { get; set; }

        public List<LookupLayerDXF> LayerDXFs { get; set; }

        public List<GeometryType> ObjectKinds { get; set; } = new List<GeometryType>();
    }
}
