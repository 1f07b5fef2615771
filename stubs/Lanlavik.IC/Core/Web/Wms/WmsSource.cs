// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wms.WmsSource: a WMS service and its capabilities.
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Web.Wms
{
    /// <summary>A WMS service given by a connection string (BaseUrl, UserName, Password).</summary>
    public class WmsSource
    {
        private readonly ConnectionString _cs;

        public WmsSource(ConnectionString cs)
        {
            _cs = cs;
        }

        /// <summary>The service's capabilities (WMS 1.1.1 or 1.3.0); null when they cannot be had.</summary>
        public async Task<Capabilities> DownloadCapabilitiesAsync()
        {
            var root = await CapabilitiesRequest.DownloadAsync(_cs, "WMS").ConfigureAwait(false);
            if (root == null)
            {
                return null;
            }
            var capability = CapabilitiesRequest.Children(root, "Capability").FirstOrDefault();
            return new Capabilities { Capability = new Capability { Layers = Layer.ReadAll(capability) } };
        }
    }
}
