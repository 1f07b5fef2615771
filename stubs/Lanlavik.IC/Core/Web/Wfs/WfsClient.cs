// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.WfsClient: a WFS service and its capabilities.
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Web.Wfs
{
    /// <summary>A client of the WFS service a connection string gives (BaseUrl, UserName, Password; TypeName, the feature
    /// type read, else the service's first; SrsId, else the type's default system); set by Reset, opened by OpenAsync.</summary>
    public class WfsClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private ConnectionString _cs;

        private string _typeName;

        /// <summary>The answer of a GetFeature request: how it ended (with the error message), the box asked and the
        /// features given.</summary>
        public class Response
        {
            public Response(WebResponseErrors status, string errorMsg, Rectangle2d zone, FeatureCollection featureCollection)
            {
                Status = status;
                ErrorMsg = errorMsg;
                Zone = zone;
                FeatureCollection = featureCollection ?? new FeatureCollection();
            }

            public WebResponseErrors Status { get; }

            public string ErrorMsg { get; }

            /// <summary>The message of the answer (<see cref="ErrorMsg"/>).</summary>
            public string Message => ErrorMsg;

            /// <summary>The box asked.</summary>
            public Rectangle2d Zone { get; }

            public FeatureCollection FeatureCollection { get; }
        }

        /// <summary>The box the feature type's features lie in, in <see cref="SrsId"/> (from the capabilities' WGS 84 box;
        /// the whole world when they give none); known once the client is opened.</summary>
        public Rectangle2d Extent { get; private set; }

        /// <summary>The system the features are asked and given in (EPSG:nnnn); known once the client is opened.</summary>
        public string SrsId { get; private set; }

        /// <summary>Points the client at the service of that connection string.</summary>
        public void Reset(ConnectionString cs)
        {
            _cs = cs;
        }

        /// <summary>Reads the service's capabilities to know the feature type and its system; false when the service cannot
        /// be read or lists no feature type.</summary>
        public async Task<bool> OpenAsync()
        {
            var root = await CapabilitiesRequest.DownloadAsync(_cs, "WFS").ConfigureAwait(false);
            if (root == null)
            {
                return false;
            }
            var list = CapabilitiesRequest.Children(root, "FeatureTypeList").FirstOrDefault();
            var types = list == null ? Enumerable.Empty<System.Xml.Linq.XElement>() : CapabilitiesRequest.Children(list, "FeatureType");
            string wanted = _cs.TryGetValue("TypeName")?.Value;
            var type = types.FirstOrDefault(e => string.IsNullOrEmpty(wanted) || CapabilitiesRequest.Text(e, "Name") == wanted);
            if (type == null)
            {
                return false;
            }
            _typeName = CapabilitiesRequest.Text(type, "Name");
            string srs = _cs.TryGetValue("SrsId")?.Value
                         ?? CapabilitiesRequest.Text(type, "DefaultSRS") ?? CapabilitiesRequest.Text(type, "DefaultCRS") ?? CapabilitiesRequest.Text(type, "SRS");
            SrsId = NormalizeSrs(srs);
            Extent = ReadExtent(type, SrsId);
            return true;
        }

        /// <summary>The features of the opened type within the box (in <see cref="SrsId"/>), asked as GeoJSON.</summary>
        public async Task<Response> DownloadAsync(Rectangle2d box)
        {
            string baseUrl = _cs?.TryGetValue("BaseUrl")?.Value;
            if (string.IsNullOrEmpty(baseUrl) || _typeName == null || !Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri _))
            {
                return new Response(WebResponseErrors.Unreachable, "The WFS service is not opened.", box, null);
            }
            string url = baseUrl + (baseUrl.Contains('?') ? (baseUrl.EndsWith("?") || baseUrl.EndsWith("&") ? string.Empty : "&") : "?")
                         + "SERVICE=WFS&VERSION=1.1.0&REQUEST=GetFeature&OUTPUTFORMAT=application%2Fjson"
                         + "&TYPENAME=" + Uri.EscapeDataString(_typeName)
                         + "&SRSNAME=" + Uri.EscapeDataString(SrsId)
                         + "&BBOX=" + string.Join(",", new[] { box.Left, box.Bottom, box.Right, box.Top }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)))
                         + "," + Uri.EscapeDataString(SrsId);
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    string user = _cs.TryGetValue("UserName")?.Value;
                    if (!string.IsNullOrEmpty(user))
                    {
                        string password = _cs.TryGetValue("Password")?.Value ?? string.Empty;
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                    }
                    using (HttpResponseMessage response = await Http.SendAsync(request).ConfigureAwait(false))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return new Response(WebResponseErrors.NotFound, response.ReasonPhrase, box, null);
                        }
                        if (!response.IsSuccessStatusCode)
                        {
                            return new Response(WebResponseErrors.Unreachable, response.ReasonPhrase, box, null);
                        }
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var features = GeoJsonFeatureReader.Read(body, SrsId);
                        if (features == null)
                        {
                            return new Response(WebResponseErrors.InvalidAnswer, "The answer is no GeoJSON feature collection.", box, null);
                        }
                        var collection = new FeatureCollection();
                        collection.Members.AddRange(features);
                        return new Response(WebResponseErrors.None, string.Empty, box, collection);
                    }
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException)
            {
                // A request the client gave up waiting for is a time-out (the caller may ask again).
                return new Response(exception is TaskCanceledException ? WebResponseErrors.Timeout : WebResponseErrors.Unreachable, exception.Message, box, null);
            }
        }

        /// <summary>The feature type's WGS 84 box (lower and upper corners: longitude, latitude) in that system.</summary>
        private static Rectangle2d ReadExtent(System.Xml.Linq.XElement type, string srsId)
        {
            double[] Corner(string name)
            {
                System.Xml.Linq.XElement box = CapabilitiesRequest.Children(type, "WGS84BoundingBox").FirstOrDefault();
                string text = box == null ? null : CapabilitiesRequest.Text(box, name);
                double[] values = text?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
                return values != null && values.Length == 2 && !values.Any(double.IsNaN) ? values : null;
            }
            double[] lower = Corner("LowerCorner") ?? new[] { -180d, -85d };
            double[] upper = Corner("UpperCorner") ?? new[] { 180d, 85d };
            var wgs84 = new Rectangle2d { Left = lower[0], Bottom = lower[1], Right = upper[0], Top = upper[1] };
            if (srsId == "EPSG:4326")
                return wgs84;
            using (var transformations = new Lanlavik.IC.Projections.TransformationCache())
            {
                return Lanlavik.IC.Projections.CoordinateTransformationExtensions.Forward(transformations.Get("EPSG:4326", srsId), wgs84);
            }
        }

        /// <summary>EPSG:nnnn from the forms the services give (urn:ogc:def:crs:EPSG::nnnn, http://www.opengis.net/gml/srs/epsg.xml#nnnn);
        /// EPSG:4326 when none is given.</summary>
        internal static string NormalizeSrs(string srs)
        {
            if (string.IsNullOrWhiteSpace(srs))
            {
                return "EPSG:4326";
            }
            string code = new string(srs.Trim().Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return code.Length == 0 ? srs.Trim() : "EPSG:" + code;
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
