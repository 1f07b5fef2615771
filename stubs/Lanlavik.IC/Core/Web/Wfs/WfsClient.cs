// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.WfsClient: a WFS service and its capabilities.
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Web.Wfs
{
    /// <summary>A client of the WFS service a connection string gives (BaseUrl, UserName, Password); set by Reset.</summary>
    public class WfsClient
    {
        private ConnectionString _cs;

        /// <summary>Points the client at the service of that connection string.</summary>
        public void Reset(ConnectionString cs)
        {
            _cs = cs;
        }

        /// <summary>The service's capabilities; FeatureTypeList null when the answer has none; null when they cannot be had.</summary>
        public async Task<Capabilities> DownloadCapabilitiesAsync()
        {
            var root = await CapabilitiesRequest.DownloadAsync(_cs, "WFS").ConfigureAwait(false);
            if (root == null)
            {
                return null;
            }
            var list = CapabilitiesRequest.Children(root, "FeatureTypeList").FirstOrDefault();
            return new Capabilities
            {
                FeatureTypeList = list == null ? null : new FeatureTypeList
                {
                    FeatureTypes = CapabilitiesRequest.Children(list, "FeatureType").Select(e => new FeatureType
                    {
                        Name = CapabilitiesRequest.Text(e, "Name"),
                        Title = CapabilitiesRequest.Text(e, "Title"),
                        Abstract = CapabilitiesRequest.Text(e, "Abstract")
                    }).ToList()
                }
            };
        }
    }
}
