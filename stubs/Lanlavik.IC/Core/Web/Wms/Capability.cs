// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wms.Capability: the Capability section of WMS capabilities.
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Web.Wms
{
    public class Capability
    {
        /// <summary>The top layers (usually one root layer), each holding its children.</summary>
        public List<Layer> Layers { get; set; } = new List<Layer>();
    }
}
