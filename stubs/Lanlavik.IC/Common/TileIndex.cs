// Stand-in for the maker's framework class Lanlavik.IC.Common.TileIndex: a map tile named by its quadkey.
using System;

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

        public override string ToString() => QuadKey;
    }
}
