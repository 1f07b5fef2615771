// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wmts.WmtsSource: a WMTS service and its capabilities.
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Web.Wmts
{
    /// <summary>A WMTS service given by a connection string (BaseUrl, UserName, Password).</summary>
    public class WmtsSource
    {
        private readonly ConnectionString _cs;

        public WmtsSource(ConnectionString cs)
        {
            _cs = cs;
        }

        /// <summary>The service's capabilities (key-value-pair request); null when they cannot be had.</summary>
        public async Task<Capabilities> DownloadCapabilitiesAsync()
        {
            var root = await CapabilitiesRequest.DownloadAsync(_cs, "WMTS").ConfigureAwait(false);
            if (root == null)
            {
                return null;
            }
            var contents = CapabilitiesRequest.Children(root, "Contents").FirstOrDefault();
            return new Capabilities
            {
                Contents = new Contents
                {
                    Layers = CapabilitiesRequest.Children(contents, "Layer").Select(e => new Layer
                    {
                        Identifier = CapabilitiesRequest.Text(e, "Identifier"),
                        Title = CapabilitiesRequest.Text(e, "Title"),
                        Abstract = CapabilitiesRequest.Text(e, "Abstract")
                    }).ToList()
                }
            };
        }
    }
}
