// Stand-in for the maker's framework class Lanlavik.IC.Core.Rasters.TilesGenerator: cuts georeferenced images into the
// web map tiles (spherical Mercator, EPSG:3857, 256 x 256 pixels, quadkey named), from the level matching the images'
// resolution up to the level where they fit in one tile. SetupImageTiles checks the images and lists the tiles; the
// tiles are then made in the background (BackgroundProcessing.Start), given by batches (TilesComputed), and the work ends
// with Done (or Aborted). Where images overlap, a tile merges them in their order (Tile.Merge, with the profile given).
// A pixel of a tile is taken from the image pixel under its centre (the image's place on the map is made affine from
// its corners, so that the projection is only computed one way).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.IC.Common;
using Lanlavik.IC.Projections;

namespace Lanlavik.IC.Core.Rasters
{
    public class TilesGenerator : IDisposable
    {
        public const int TileSize = 256;

        /// <summary>The deepest level made.</summary>
        public const int MaxLevel = 22;

        private const string MercatorSrsId = "EPSG:3857";

        private readonly int _threadCount;
        private readonly int _batchSize;
        private readonly TileSchema _schema = TileSchema.CreateSphericalMercatorWorldSchema();
        private readonly List<Source> _sources = new List<Source>();
        private List<TileIndex> _tiles = new List<TileIndex>();
        private Tile.Profil _profil;

        /// <param name="threadCount">How many tiles are made at once.</param>
        /// <param name="batchSize">How many tiles each <see cref="TilesComputed"/> gives.</param>
        public TilesGenerator(int threadCount, int batchSize)
        {
            _threadCount = Math.Max(1, threadCount);
            _batchSize = Math.Max(1, batchSize);
            BackgroundProcessing = new BackgroundProcessing(Generate);
        }

        /// <summary>How the images are checked.</summary>
        public enum ResultCodes
        {
            /// <summary>The image can be tiled.</summary>
            Default,
            /// <summary>Its pixel size cannot be used (none, or finer than the deepest level).</summary>
            IncorrectResolution,
            /// <summary>It is turned on the map.</summary>
            IncorrectRotation,
            /// <summary>Its system cannot be moved to the web map's.</summary>
            IncorrectSrs,
            /// <summary>It cannot be read.</summary>
            OpenFailed
        }

        /// <summary>An image to tile, with the georeferencing read beside it (null: the image's own).</summary>
        public class InputFile
        {
            public InputFile(string filename, GdalGeoTransform transform)
            {
                Filename = filename;
                Transform = transform;
            }

            public string Filename { get; }

            public GdalGeoTransform Transform { get; }
        }

        /// <summary>The check of an image.</summary>
        public class Result
        {
            public Result(string filename, ResultCodes resultCode)
            {
                Filename = filename;
                ResultCode = resultCode;
            }

            public string Filename { get; }

            public ResultCodes ResultCode { get; }
        }

        /// <summary>The making of the tiles, in the background.</summary>
        public BackgroundProcessing BackgroundProcessing { get; }

        /// <summary>Raised with each batch of tiles made (on the background thread).</summary>
        public event EventHandler<TilesEventArgs> TilesComputed;

        /// <summary>The tiles to make.</summary>
        public int TilesCount => _tiles.Count;

        /// <summary>The tiles made so far.</summary>
        public int TilesDone { get; private set; }

        /// <summary>The rectangle the images that can be tiled cover, in the web map's system (EPSG:3857).</summary>
        public Rectangle2d Zone { get; private set; }

        /// <summary>What stopped the making of the tiles; null when nothing did.</summary>
        public Exception ExceptionThrown { get; private set; }

        /// <summary>Opens and checks each image (one result each, in order) and lists the tiles of those that can be tiled.</summary>
        public List<Result> SetupImageTiles(List<InputFile> inputFiles, Tile.Profil profil, string srsId)
        {
            _profil = profil;
            DisposeSources();
            var results = new List<Result>();
            var tiles = new Dictionary<string, TileIndex>();
            using (var transformations = new TransformationCache())
            {
                foreach (InputFile input in inputFiles)
                {
                    var image = new GdalSource();
                    if (!image.Open(input.Filename, input.Transform))
                    {
                        image.Dispose();
                        results.Add(new Result(input.Filename, ResultCodes.OpenFailed));
                        continue;
                    }
                    if (image.Transform.IsRotated)
                    {
                        image.Dispose();
                        results.Add(new Result(input.Filename, ResultCodes.IncorrectRotation));
                        continue;
                    }
                    Transformation toMercator;
                    try
                    {
                        toMercator = transformations.Get(srsId, MercatorSrsId);
                    }
                    catch (NotSupportedException)
                    {
                        image.Dispose();
                        results.Add(new Result(input.Filename, ResultCodes.IncorrectSrs));
                        continue;
                    }
                    var source = new Source(image, toMercator);
                    int deepest = source.GetLevel(_schema.World.Width);
                    if (double.IsNaN(source.PixelSize) || source.PixelSize <= 0 || deepest > MaxLevel)
                    {
                        image.Dispose();
                        results.Add(new Result(input.Filename, ResultCodes.IncorrectResolution));
                        continue;
                    }
                    results.Add(new Result(input.Filename, ResultCodes.Default));
                    _sources.Add(source);
                    int shallowest = Math.Max(0, Math.Min(deepest, (int)Math.Floor(Math.Log(_schema.World.Width / Math.Max(source.Extent.Width, source.Extent.Height), 2))));
                    for (int level = shallowest; level <= Math.Max(deepest, 0); level++)
                    {
                        foreach (TileInView tile in _schema.GetTilesInView(source.Extent, level))
                            tiles[tile.Tile.QuadKey] = tile.Tile;
                    }
                }
            }
            _tiles = tiles.Values.OrderBy(tile => tile.Level).ThenBy(tile => tile.QuadKey, StringComparer.Ordinal).ToList();
            Zone = Rectangle2d.Union(_sources.Select(source => source.Extent));
            TilesDone = 0;
            return results;
        }

        public void Dispose()
        {
            BackgroundProcessing.Abort();
            DisposeSources();
        }

        private void DisposeSources()
        {
            foreach (Source source in _sources)
                source.Image.Dispose();
            _sources.Clear();
        }

        private void Generate(CancellationToken cancellation)
        {
            ExceptionThrown = null;
            try
            {
                for (int start = 0; start < _tiles.Count; start += _batchSize)
                {
                    if (cancellation.IsCancellationRequested)
                        return;
                    List<TileIndex> batch = _tiles.Skip(start).Take(_batchSize).ToList();
                    var made = new Tile[batch.Count];
                    Parallel.For(0, batch.Count, new ParallelOptions { MaxDegreeOfParallelism = _threadCount, CancellationToken = cancellation }, i => made[i] = MakeTile(batch[i]));
                    TilesComputed?.Invoke(this, new TilesEventArgs(made.Where(tile => tile != null).ToList()));
                    TilesDone += batch.Count;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ExceptionThrown = ex;
            }
        }

        /// <summary>The tile made of the images it meets, merged in their order; null when none covers a pixel of it.</summary>
        private Tile MakeTile(TileIndex index)
        {
            Rectangle2d extent = _schema.GetTileExtent(index);
            Tile tile = null;
            foreach (Source source in _sources.Where(item => item.Extent.IsIntersecting(extent)))
            {
                Tile drawn = source.Draw(index, extent);
                if (drawn != null)
                    tile = tile == null ? drawn : Tile.Merge(tile, drawn, _profil);
            }
            return tile;
        }

        /// <summary>An image checked, with its place in the web map's system.</summary>
        private sealed class Source
        {
            // Map (Mercator) point = M0 + column * U + row * V; its inverse gives the pixel under a point.
            private readonly double _x0, _y0, _ux, _uy, _vx, _vy, _det;

            public Source(GdalSource image, Transformation toMercator)
            {
                Image = image;
                Point2d topLeft = toMercator.Forward(image.Transform.ToMap(0, 0));
                Point2d topRight = toMercator.Forward(image.Transform.ToMap(image.Width, 0));
                Point2d bottomLeft = toMercator.Forward(image.Transform.ToMap(0, image.Height));
                Point2d bottomRight = toMercator.Forward(image.Transform.ToMap(image.Width, image.Height));
                _x0 = topLeft.X;
                _y0 = topLeft.Y;
                _ux = (topRight.X - topLeft.X) / image.Width;
                _uy = (topRight.Y - topLeft.Y) / image.Width;
                _vx = (bottomLeft.X - topLeft.X) / image.Height;
                _vy = (bottomLeft.Y - topLeft.Y) / image.Height;
                _det = _ux * _vy - _uy * _vx;
                PixelSize = Math.Sqrt(Math.Abs(_det));
                Point2d[] corners = { topLeft, topRight, bottomLeft, bottomRight };
                Extent = Rectangle2d.GetBounding(corners);
            }

            public GdalSource Image { get; }

            /// <summary>The side of a pixel of the image in the web map's system.</summary>
            public double PixelSize { get; }

            public Rectangle2d Extent { get; }

            /// <summary>The level whose pixels are not larger than the image's.</summary>
            public int GetLevel(double worldWidth)
            {
                return (int)Math.Ceiling(Math.Log(worldWidth / (TileSize * PixelSize), 2));
            }

            public Tile Draw(TileIndex index, Rectangle2d extent)
            {
                var rgb = new byte[TileSize * TileSize * 3];
                var alpha = new byte[TileSize * TileSize];
                bool any = false;
                double step = extent.Width / TileSize;
                for (int row = 0; row < TileSize; row++)
                {
                    double y = extent.Top - (row + 0.5) * step;
                    for (int column = 0; column < TileSize; column++)
                    {
                        double x = extent.Left + (column + 0.5) * step;
                        double dx = x - _x0, dy = y - _y0;
                        int imageColumn = (int)Math.Floor((dx * _vy - dy * _vx) / _det);
                        int imageRow = (int)Math.Floor((_ux * dy - _uy * dx) / _det);
                        if (imageColumn < 0 || imageRow < 0 || imageColumn >= Image.Width || imageRow >= Image.Height)
                            continue;
                        (byte r, byte g, byte b, byte a) = Image.GetPixel(imageColumn, imageRow);
                        int pixel = row * TileSize + column;
                        rgb[3 * pixel] = r;
                        rgb[3 * pixel + 1] = g;
                        rgb[3 * pixel + 2] = b;
                        alpha[pixel] = a;
                        any |= a != 0;
                    }
                }
                return any ? new Tile(index, rgb, alpha) : null;
            }
        }
    }

    /// <summary>A batch of tiles made.</summary>
    public class TilesEventArgs : EventArgs
    {
        public TilesEventArgs(List<Tile> tiles)
        {
            Tiles = tiles;
        }

        public List<Tile> Tiles { get; }
    }

    /// <summary>A work run on a background thread: Start runs it, Abort asks it to stop; Done is raised when it ends by
    /// itself, Aborted when it stopped on Abort.</summary>
    public class BackgroundProcessing
    {
        private readonly Action<CancellationToken> _work;
        private CancellationTokenSource _cancellation;

        public BackgroundProcessing(Action<CancellationToken> work)
        {
            _work = work;
        }

        public event EventHandler Done;

        public event EventHandler Aborted;

        public bool IsRunning { get; private set; }

        public void Start()
        {
            if (IsRunning)
                return;
            IsRunning = true;
            _cancellation = new CancellationTokenSource();
            CancellationToken token = _cancellation.Token;
            Task.Run(() =>
            {
                try
                {
                    _work(token);
                }
                finally
                {
                    IsRunning = false;
                }
                if (token.IsCancellationRequested)
                    Aborted?.Invoke(this, EventArgs.Empty);
                else
                    Done?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Abort()
        {
            _cancellation?.Cancel();
        }
    }
}
