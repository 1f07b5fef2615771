// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wms.Layer: a WMS layer and the layers nested in it.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Lanlavik.IC.Core.Web.Wms
{
    public class Layer
    {
        /// <summary>The name to request the layer by; null for a group that cannot be requested.</summary>
        public string Name { get; set; }

        public string Title { get; set; }

        public string Abstract { get; set; }

        public List<Layer> Children { get; set; } = new List<Layer>();

        /// <summary>The Layer elements directly under the element, with their nested layers.</summary>
        internal static List<Layer> ReadAll(XElement parent) =>
            CapabilitiesRequest.Children(parent, "Layer").Select(e => new Layer
            {
                Name = CapabilitiesRequest.Text(e, "Name"),
                Title = CapabilitiesRequest.Text(e, "Title"),
                Abstract = CapabilitiesRequest.Text(e, "Abstract"),
                Children = ReadAll(e)
            }).ToList();
    }
}
