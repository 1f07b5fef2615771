// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wmts.WmtsSource: a WMTS service (connection string:
// BaseUrl, Layer, Format, Style), its capabilities, and once opened on a layer and a tile matrix set, its tiles (asked by
// quad key, in the KVP GetTile form).
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Rasters;

namespace Lanlavik.IC.Core.Web.Wmts
{
    public class WmtsSource
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The scale denominator of web Mercator's level 0 (one 256-pixel tile for the world, 0.28 mm pixels).</summary>
        private const double WebMercatorLevel0Scale = 559082264.0287178;

        private readonly ConnectionString _cs;
        private Layer _layer;
        private TileMatrixSet _tileMatrixSet;

        public WmtsSource(ConnectionString cs)
        {
            _cs = cs;
        }

        /// <summary>The layer the connection string asks for.</summary>
        public string LayerName => _cs?.TryGetValue("Layer")?.Value;

        /// <summary>The tiles the source gives; known once it is opened.</summary>
        public TileSchema Schema { get; private set; }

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
                        Abstract = CapabilitiesRequest.Text(e, "Abstract"),
                        TileMatrixSetLinks = CapabilitiesRequest.Children(e, "TileMatrixSetLink")
                            .Select(link => new TileMatrixSetLink { TileMatrixSet = CapabilitiesRequest.Text(link, "TileMatrixSet") }).ToList()
                    }).ToList(),
                    TileMatrixSets = CapabilitiesRequest.Children(contents, "TileMatrixSet").Select(e => new TileMatrixSet
                    {
                        Identifier = CapabilitiesRequest.Text(e, "Identifier"),
                        SupportedCRS = CapabilitiesRequest.Text(e, "SupportedCRS"),
                        TileMatrices = CapabilitiesRequest.Children(e, "TileMatrix").Select(m => new TileMatrix
                        {
                            Identifier = CapabilitiesRequest.Text(m, "Identifier"),
                            ScaleDenominator = Number(CapabilitiesRequest.Text(m, "ScaleDenominator")),
                            TopLeftCorner = Corner(CapabilitiesRequest.Text(m, "TopLeftCorner")),
                            TileWidth = (int)Number(CapabilitiesRequest.Text(m, "TileWidth")),
                            TileHeight = (int)Number(CapabilitiesRequest.Text(m, "TileHeight")),
                            MatrixWidth = (int)Number(CapabilitiesRequest.Text(m, "MatrixWidth")),
                            MatrixHeight = (int)Number(CapabilitiesRequest.Text(m, "MatrixHeight"))
                        }).OrderByDescending(m => m.ScaleDenominator).ToList()
                    }).ToList()
                }
            };
        }

        /// <summary>Opens the source on that layer and tile matrix set; false when the set has no matrix or is not in web
        /// Mercator (the quad-key tiles the map asks are web Mercator's).</summary>
        public bool Open(Capabilities capabilities, Layer layer, TileMatrixSet tileMatrixSet)
        {
            if (layer == null || tileMatrixSet == null || tileMatrixSet.TileMatrices.Count == 0 || !WmtsHelper.IsWebMercatorCrs(tileMatrixSet))
            {
                return false;
            }
            _layer = layer;
            _tileMatrixSet = tileMatrixSet;
            Schema = TileSchema.CreateSphericalMercatorWorldSchema();
            return true;
        }

        /// <summary>The tile of that quad key (NotFound when the set has no matrix at its level).</summary>
        public async Task<GetTileResponse> GetTileAsync(TileIndex index, GetTileHints hints)
        {
            string baseUrl = _cs?.TryGetValue("BaseUrl")?.Value;
            TileMatrix matrix = _tileMatrixSet?.TileMatrices.FirstOrDefault(m => m.ScaleDenominator > 0 && (int)Math.Round(Math.Log(WebMercatorLevel0Scale / m.ScaleDenominator, 2)) == index.Level);
            if (string.IsNullOrEmpty(baseUrl) || _layer == null || matrix == null)
            {
                return new GetTileResponse(WebResponseErrors.NotFound, "No tile at that level.", null);
            }
            int column = 0, row = 0;
            foreach (char digit in index.QuadKey)
            {
                int value = digit - '0';
                column = column * 2 + (value & 1);
                row = row * 2 + ((value & 2) >> 1);
            }
            string url = baseUrl + (baseUrl.Contains('?') ? (baseUrl.EndsWith("?") || baseUrl.EndsWith("&") ? string.Empty : "&") : "?")
                         + "SERVICE=WMTS&REQUEST=GetTile&VERSION=1.0.0"
                         + "&LAYER=" + Uri.EscapeDataString(_layer.Identifier)
                         + "&STYLE=" + Uri.EscapeDataString(_cs.TryGetValue("Style")?.Value ?? "default")
                         + "&FORMAT=" + Uri.EscapeDataString(_cs.TryGetValue("Format")?.Value ?? "image/png")
                         + "&TILEMATRIXSET=" + Uri.EscapeDataString(_tileMatrixSet.Identifier)
                         + "&TILEMATRIX=" + Uri.EscapeDataString(matrix.Identifier)
                         + "&TILEROW=" + row.ToString(CultureInfo.InvariantCulture)
                         + "&TILECOL=" + column.ToString(CultureInfo.InvariantCulture);
            try
            {
                using (HttpResponseMessage response = await Http.GetAsync(url).ConfigureAwait(false))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        return new GetTileResponse(WebResponseErrors.NotFound, response.ReasonPhrase, null);
                    if (!response.IsSuccessStatusCode)
                        return new GetTileResponse(WebResponseErrors.Unreachable, response.ReasonPhrase, null);
                    byte[] image = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    return new GetTileResponse(WebResponseErrors.None, string.Empty, new Tile(index, image));
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException)
            {
                return new GetTileResponse(exception is TaskCanceledException ? WebResponseErrors.Timeout : WebResponseErrors.Unreachable, exception.Message, null);
            }
        }

        private static double Number(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0d;

        private static Point2d Corner(string text)
        {
            string[] parts = (text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 ? new Point2d(Number(parts[0]), Number(parts[1])) : default;
        }
    }
}
