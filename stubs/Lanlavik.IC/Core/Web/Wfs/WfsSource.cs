// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.WfsSource: a virtual sheet fed by a WFS service (the
// connection string's BaseUrl, FeatureTypeName, UserName and Password): the features of each zone the map shows are asked
// with GetFeature (GML 2 geometries, read by NetTopologySuite), handed to Downloaded, then those not yet on the sheet to
// Store, which maps their GML ids to the ids of the objects it makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.VirtualSheets;

namespace Lanlavik.IC.Core.Web.Wfs
{
    public class WfsSource : VirtualSheetSource
    {
        private static readonly XNamespace Gml = "http://www.opengis.net/gml";
        private readonly Dictionary<string, Guid> _mappedGmlIds = new Dictionary<string, Guid>();

        public WfsSource(ConnectionString cs)
        {
            ConnectionString = cs;
        }

        public ConnectionString ConnectionString { get; }

        /// <summary>Opening the source for a sheet forgets the features stored on the previous one.</summary>
        public override Task<bool> OpenAsync(MapEngine engine, Guid idSheet)
        {
            _mappedGmlIds.Clear();
            return Task.FromResult(true);
        }

        public override async Task GetContentAsync(Request request, SheetUpdater scheduler)
        {
            List<Feature> features = await DownloadAsync(request.FrustumDevice.Bounding, request.SrsId).ConfigureAwait(false);
            features = features.Where(item => item.Geometries.Count != 0 && !_mappedGmlIds.ContainsKey(item.GmlId))
                .GroupBy(item => item.GmlId).Select(group => group.First()).ToList();
            if (features.Count == 0)
                return;
            Downloaded(features);
            scheduler.Post(() => Store(features.Where(item => !_mappedGmlIds.ContainsKey(item.GmlId)).ToList(), _mappedGmlIds));
        }

        /// <summary>The features downloaded, before they are stored (to reproject or clean them).</summary>
        protected virtual void Downloaded(List<Feature> features)
        {
        }

        /// <summary>Stores the features on the sheet, adding to <paramref name="mappedGmlIds"/> the object id of each GML id stored.</summary>
        protected virtual void Store(List<Feature> features, IDictionary<string, Guid> mappedGmlIds)
        {
        }

        /// <summary>The features of the service's feature type within the zone, in that spatial reference system.</summary>
        public async Task<List<Feature>> DownloadAsync(Rectangle2d zone, string srsId)
        {
            string url = ConnectionString["BaseUrl"];
            string query = string.Format(CultureInfo.InvariantCulture,
                "service=WFS&version=1.1.0&request=GetFeature&typeName={0}&srsName={1}&outputFormat=GML2&bbox={2},{3},{4},{5},{1}",
                Uri.EscapeDataString(ConnectionString["FeatureTypeName"]), Uri.EscapeDataString(srsId), zone.Left, zone.Bottom, zone.Right, zone.Top);
            using (var client = new HttpClient())
            {
                string userName = ConnectionString.TryGetValue("UserName")?.Value;
                if (!string.IsNullOrEmpty(userName))
                {
                    string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + ConnectionString.TryGetValue("Password")?.Value));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                }
                string answer = await client.GetStringAsync(url + (url.Contains("?") ? "&" : "?") + query).ConfigureAwait(false);
                return ReadFeatures(XDocument.Parse(answer), srsId);
            }
        }

        /// <summary>The features of a GML feature collection: the children of its feature members.</summary>
        public static List<Feature> ReadFeatures(XDocument collection, string srsId)
        {
            var reader = new NetTopologySuite.IO.GML2.GMLReader();
            var features = new List<Feature>();
            foreach (XElement element in collection.Descendants().Where(item => item.Name.LocalName == "featureMember" || item.Name.LocalName == "featureMembers").SelectMany(item => item.Elements()))
            {
                string gmlId = (string)element.Attribute(Gml + "id") ?? (string)element.Attribute("fid") ?? Guid.NewGuid().ToString();
                var feature = new Feature(gmlId);
                foreach (XElement property in element.Elements())
                {
                    XElement geometry = property.Elements().FirstOrDefault(item => item.Name.Namespace == Gml);
                    if (geometry != null)
                        feature.Geometries.Add(new KeyValuePair<string, GeometryBase>(property.Name.LocalName, GeometryBase.FromWKB(reader.Read(geometry.ToString()).AsBinary(), srsId)));
                    else if (!property.HasElements)
                        feature.Properties.Add(new KeyValuePair<string, string>(property.Name.LocalName, property.Value));
                }
                features.Add(feature);
            }
            return features;
        }
    }
}
