// Stand-in for the maker's framework class Lanlavik.IC.Common.TileIndex: a map tile named by its quadkey.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common
{
    public class TileIndex
    {
        public TileIndex(string quadKey)
        {
            QuadKey = quadKey ?? throw new ArgumentNullException(nameof(quadKey));
        }

        public string QuadKey { get; }

        /// <summary>Zoom level: one quadkey digit a level.</summary>
        public int Level => QuadKey.Length;

        /// <summary>The four tiles of the next level that this tile covers.</summary>
        public IEnumerable<TileIndex> GetDownTileIndexes()
        {
            for (int digit = 0; digit < 4; digit++)
            {
                yield return new TileIndex(QuadKey + digit.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public override string ToString() => QuadKey;
    }
}
