// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wmts.Capabilities: a WMTS capabilities document.
namespace Lanlavik.IC.Core.Web.Wmts
{
    public class Capabilities
    {
        public Contents Contents { get; set; }
    }
}
