// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Sigpac.Client: a client of a Sigpac vector tile service,
// read tile by tile (web Mercator tiles). The service's address is no constant here: it is the template of the setting
// LANLAVIK_SIGPAC_URL (environment), with {sheet}, {z}, {x} and {y}, answering GeoJSON; without it the service is
// unreachable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Web.Wfs;

namespace Lanlavik.IC.Core.Web.Sigpac
{
    public class Client
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The sheet (layer) of the service read.</summary>
        public string SheetName { get; set; }

        /// <summary>The system of the tiles and of the features given.</summary>
        public string SrsId => "EPSG:3857";

        /// <summary>The tiles of the service: the web Mercator world.</summary>
        public static TileSchema CreateTileSchema() => TileSchema.CreateSphericalMercatorWorldSchema();

        /// <summary>The features of a tile.</summary>
        public async Task<Response> DownloadAsync(TileIndex tileIndex)
        {
            string template = Environment.GetEnvironmentVariable("LANLAVIK_SIGPAC_URL");
            if (string.IsNullOrEmpty(template) || tileIndex == null)
            {
                return new Response(WebResponseErrors.Unreachable, "No Sigpac service is set (LANLAVIK_SIGPAC_URL).", null);
            }
            int x = 0, y = 0;
            foreach (char digit in tileIndex.QuadKey)
            {
                int value = digit - '0';
                x = (x << 1) | (value & 1);
                y = (y << 1) | ((value & 2) >> 1);
            }
            string url = template.Replace("{sheet}", Uri.EscapeDataString(SheetName ?? string.Empty))
                                 .Replace("{z}", tileIndex.Level.ToString(CultureInfo.InvariantCulture))
                                 .Replace("{x}", x.ToString(CultureInfo.InvariantCulture))
                                 .Replace("{y}", y.ToString(CultureInfo.InvariantCulture));
            try
            {
                using (HttpResponseMessage response = await Http.GetAsync(url).ConfigureAwait(false))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return new Response(WebResponseErrors.NotFound, response.ReasonPhrase, null);
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        return new Response(WebResponseErrors.Unreachable, response.ReasonPhrase, null);
                    }
                    var features = GeoJsonFeatureReader.Read(await response.Content.ReadAsStringAsync().ConfigureAwait(false), SrsId);
                    return features == null
                        ? new Response(WebResponseErrors.InvalidAnswer, "The answer is no GeoJSON feature collection.", null)
                        : new Response(WebResponseErrors.None, string.Empty, features);
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException || exception is UriFormatException || exception is InvalidOperationException)
            {
                return new Response(WebResponseErrors.Unreachable, exception.Message, null);
            }
        }

        /// <summary>The answer for a tile: how the request ended and the features of the tile.</summary>
        public class Response
        {
            public Response(WebResponseErrors status, string message, List<Feature> featureCollection)
            {
                Status = status;
                Message = message;
                FeatureCollection = featureCollection ?? new List<Feature>();
            }

            public WebResponseErrors Status { get; }

            public string Message { get; }

            public List<Feature> FeatureCollection { get; }
        }
    }
}
