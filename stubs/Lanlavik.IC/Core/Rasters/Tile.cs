// Stand-in for the maker's framework class Lanlavik.IC.Core.Rasters.Tile: a raster tile, its colour and transparency bytes.
using System;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Rasters
{
    public class Tile
    {
        public Tile(TileIndex index, byte[] rgb, byte[] alpha)
        {
            Index = index;
            Rgb = rgb;
            Alpha = alpha;
        }

        /// <summary>A tile given as an encoded image (PNG, JPEG...): its bytes are kept as they came.</summary>
        public Tile(TileIndex index, byte[] image)
        {
            Index = index;
            Image = image;
        }

        /// <summary>The encoded image of the tile; null for a tile given as colour and transparency bytes.</summary>
        public byte[] Image { get; }

        public TileIndex Index { get; }

        /// <summary>The colour bytes; null when the tile carries none.</summary>
        public byte[] Rgb { get; }

        /// <summary>The transparency bytes; null when the tile carries none.</summary>
        public byte[] Alpha { get; }

        /// <summary>How the pixels of two tiles of one place are merged: a land map (parcel lines over blank) or a photo.</summary>
        public enum Profil
        {
            Fonciere,
            Photo
        }

        /// <summary>The tile of one place made of a stored tile and a new one: each pixel the new tile covers (alpha not
        /// zero; with the land profile, also not white) is taken from it, the others stay as stored.</summary>
        public static Tile Merge(Tile stored, Tile added, Profil profil)
        {
            if (stored == null || stored.Rgb == null)
                return added;
            if (added == null || added.Rgb == null)
                return stored;
            int pixels = Math.Min(stored.Rgb.Length, added.Rgb.Length) / 3;
            byte[] rgb = (byte[])stored.Rgb.Clone();
            byte[] alpha = stored.Alpha != null ? (byte[])stored.Alpha.Clone() : null;
            for (int i = 0; i < pixels; i++)
            {
                bool covered = added.Alpha == null || (i < added.Alpha.Length && added.Alpha[i] != 0);
                if (covered && profil == Profil.Fonciere)
                    covered = !(added.Rgb[3 * i] == 255 && added.Rgb[3 * i + 1] == 255 && added.Rgb[3 * i + 2] == 255);
                if (!covered)
                    continue;
                Array.Copy(added.Rgb, 3 * i, rgb, 3 * i, 3);
                if (alpha != null && i < alpha.Length)
                    alpha[i] = added.Alpha != null ? added.Alpha[i] : (byte)255;
            }
            return new Tile(stored.Index, rgb, alpha);
        }
    }
}
