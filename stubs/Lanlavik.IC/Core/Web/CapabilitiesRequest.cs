// Stand-in helper of the maker's framework web clients (Lanlavik.IC.Core.Web): fetches an OGC GetCapabilities document.
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Web
{
    /// <summary>
    /// GetCapabilities of the service at the connection string's BaseUrl (SERVICE and REQUEST added to its query),
    /// with basic authentication when UserName is given. Null when the address is missing, the request fails or
    /// the answer is not XML.
    /// </summary>
    internal static class CapabilitiesRequest
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static async Task<XElement> DownloadAsync(ConnectionString cs, string service)
        {
            string baseUrl = cs?.TryGetValue("BaseUrl")?.Value;
            if (string.IsNullOrEmpty(baseUrl) || !Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri _))
            {
                return null;
            }
            string url = baseUrl + (baseUrl.Contains('?') ? (baseUrl.EndsWith("?") || baseUrl.EndsWith("&") ? string.Empty : "&") : "?")
                         + "SERVICE=" + service + "&REQUEST=GetCapabilities";
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    string user = cs.TryGetValue("UserName")?.Value;
                    if (!string.IsNullOrEmpty(user))
                    {
                        string password = cs.TryGetValue("Password")?.Value ?? string.Empty;
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return XDocument.Parse(body).Root;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is System.Xml.XmlException)
            {
                return null;
            }
        }

        /// <summary>The child elements of that local name, whatever their namespace (capabilities differ by version).</summary>
        public static System.Collections.Generic.IEnumerable<XElement> Children(XElement parent, string localName) =>
            parent?.Elements().Where(e => e.Name.LocalName == localName) ?? Enumerable.Empty<XElement>();

        /// <summary>The trimmed text of the first child of that local name, or null.</summary>
        public static string Text(XElement parent, string localName) => Children(parent, localName).FirstOrDefault()?.Value.Trim();
    }
}
