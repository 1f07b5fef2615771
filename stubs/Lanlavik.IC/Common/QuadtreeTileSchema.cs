// Stand-in for the maker's framework class Lanlavik.IC.Common.QuadtreeTileSchema: a quadtree of square tiles over an
// extent (level 0 the square around it, each level cutting each tile in four, the tiles named by quad keys), which
// remembers the tiles it was given, to tell which tiles of a zone are still missing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common
{
    public class QuadtreeTileSchema
    {
        /// <summary>The deepest level the schema cuts to.</summary>
        public const int MaxLevel = 20;

        private readonly HashSet<string> _present = new HashSet<string>();
        private Rectangle2d _root;

        public QuadtreeTileSchema()
        {
            Reset(new Rectangle2d { Left = 0, Bottom = 0, Right = 1, Top = 1 });
        }

        /// <summary>Starts again over that extent, with no tile.</summary>
        public void Reset(Rectangle2d extent)
        {
            double size = Math.Max(Math.Max(extent.Width, extent.Height), 1e-9);
            double centreX = (extent.Left + extent.Right) / 2, centreY = (extent.Bottom + extent.Top) / 2;
            _root = new Rectangle2d(centreX - size / 2, centreY - size / 2, size, size);
            _present.Clear();
        }

        /// <summary>The level whose tiles are about the size of the zone (not smaller than its larger side).</summary>
        public int GetLevel(Rectangle2d zone)
        {
            double zoneSize = Math.Max(zone.Width, zone.Height);
            if (zoneSize <= 0)
                return MaxLevel;
            int level = (int)Math.Floor(Math.Log(_root.Width / zoneSize, 2));
            return Math.Max(0, Math.Min(MaxLevel, level));
        }

        /// <summary>The rectangle of the tile.</summary>
        public Rectangle2d GetExtent(TileIndex tile)
        {
            double left = _root.Left, top = _root.Top, size = _root.Width;
            foreach (char digit in tile.QuadKey)
            {
                size /= 2;
                int value = digit - '0';
                if ((value & 1) != 0)
                    left += size;
                if ((value & 2) != 0)
                    top -= size;
            }
            return new Rectangle2d(left, top - size, size, size);
        }

        /// <summary>The tiles of that level meeting the zone that were not given yet (nor a tile holding them).</summary>
        public List<TileIndex> GetMissing(Rectangle2d zone, int level)
        {
            var missing = new List<TileIndex>();
            Collect(string.Empty, zone, level, missing);
            return missing;
        }

        /// <summary>Remembers the tiles as given.</summary>
        public void Add(IEnumerable<TileIndex> tiles)
        {
            foreach (TileIndex tile in tiles)
                _present.Add(tile.QuadKey);
        }

        private void Collect(string quadKey, Rectangle2d zone, int level, List<TileIndex> missing)
        {
            if (_present.Contains(quadKey) || !GetExtent(new TileIndex(quadKey)).IsIntersecting(zone))
                return;
            if (quadKey.Length == level)
            {
                missing.Add(new TileIndex(quadKey));
                return;
            }
            for (int digit = 0; digit < 4; digit++)
                Collect(quadKey + (char)('0' + digit), zone, level, missing);
        }
    }
}
