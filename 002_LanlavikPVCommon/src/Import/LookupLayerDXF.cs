using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A layer of a DXF file an import reads, by its name, with the kinds of geometry it holds.</summary>
    public class LookupLayerDXF
    {
        [Key]
        public string Name { get; set; }

        public List<GeometryType> ObjectKinds { get; set; } = new List<GeometryType>();
    }
}
