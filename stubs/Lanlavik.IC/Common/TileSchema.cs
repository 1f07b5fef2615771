// Stand-in for the maker's framework class Lanlavik.IC.Common.TileSchema: how a square world extent is cut into
// quadkey tiles (level n: 2^n x 2^n tiles; each quadkey digit adds 1 for the right half, 2 for the lower half).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Lanlavik.IC.Common
{
    public class TileSchema
    {
        /// <summary>Half the side of the spherical Mercator (EPSG:3857) world, in metres.</summary>
        private const double SphericalMercatorHalfWorld = 20037508.342789244;

        public TileSchema(Rectangle2d world)
        {
            World = world;
        }

        public Rectangle2d World { get; }

        /// <summary>The schema of the web map tiles: the spherical Mercator world, from -20037508.34 to 20037508.34 on both axes.</summary>
        public static TileSchema CreateSphericalMercatorWorldSchema()
        {
            return new TileSchema(new Rectangle2d(-SphericalMercatorHalfWorld, -SphericalMercatorHalfWorld, 2 * SphericalMercatorHalfWorld, 2 * SphericalMercatorHalfWorld));
        }

        /// <summary>The extent of a tile: the world cut in two on each axis once per quadkey digit.</summary>
        public Rectangle2d GetTileExtent(TileIndex index)
        {
            double left = World.Left, top = World.Top, width = World.Width, height = World.Height;
            foreach (char digit in index.QuadKey)
            {
                int value = digit - '0';
                width /= 2;
                height /= 2;
                if ((value & 1) != 0)
                    left += width;
                if ((value & 2) != 0)
                    top -= height;
            }
            return new Rectangle2d(left, top - height, width, height);
        }

        /// <summary>The tiles of a level that the view rectangle meets, row by row from the top left.</summary>
        public IEnumerable<TileInView> GetTilesInView(Rectangle2d view, int level)
        {
            int count = 1 << level;
            double width = World.Width / count, height = World.Height / count;
            int firstColumn = Clamp((int)Math.Floor((view.Left - World.Left) / width), count);
            int lastColumn = Clamp((int)Math.Floor((view.Right - World.Left) / width), count);
            int firstRow = Clamp((int)Math.Floor((World.Top - view.Top) / height), count);
            int lastRow = Clamp((int)Math.Floor((World.Top - view.Bottom) / height), count);
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    var index = new TileIndex(ToQuadKey(column, row, level));
                    yield return new TileInView(index, GetTileExtent(index));
                }
            }
        }

        /// <summary>The tiles of a level that a rectangle meets (a point's tile for an empty rectangle).</summary>
        public TileRange GetRange(Rectangle2d rectangle, int level) => new TileRange(this, rectangle, level);

        private static int Clamp(int value, int count) => Math.Max(0, Math.Min(count - 1, value));

        private static string ToQuadKey(int column, int row, int level)
        {
            var quadKey = new StringBuilder(level);
            for (int i = level; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                int digit = ((column & mask) != 0 ? 1 : 0) + ((row & mask) != 0 ? 2 : 0);
                quadKey.Append(digit.ToString(CultureInfo.InvariantCulture));
            }
            return quadKey.ToString();
        }
    }

    /// <summary>The tiles of a level that a rectangle meets.</summary>
    public class TileRange
    {
        private readonly TileSchema _schema;

        public TileRange(TileSchema schema, Rectangle2d rectangle, int level)
        {
            _schema = schema;
            Rectangle = rectangle;
            Level = level;
        }

        public Rectangle2d Rectangle { get; }

        public int Level { get; }

        /// <summary>The tiles, row by row from the top left.</summary>
        public IEnumerable<TileIndex> GetTileIndexes()
        {
            foreach (TileInView tile in _schema.GetTilesInView(Rectangle, Level))
                yield return tile.Tile;
        }
    }

    /// <summary>A tile met by a view, and its extent.</summary>
    public class TileInView
    {
        public TileInView(TileIndex tile, Rectangle2d extent)
        {
            Tile = tile;
            Extent = extent;
        }

        public TileIndex Tile { get; }

        public Rectangle2d Extent { get; }
    }
}
