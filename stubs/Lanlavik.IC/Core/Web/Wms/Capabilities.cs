// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wms.Capabilities: a WMS capabilities document.
namespace Lanlavik.IC.Core.Web.Wms
{
    public class Capabilities
    {
        public Capability Capability { get; set; }
    }
}
