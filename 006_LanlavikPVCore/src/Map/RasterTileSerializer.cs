using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Provides methods for the (de)serialization of <see cref="Tile"/> as stream defined as <see cref="TileStreamFormat"/>.
    /// </summary>
    public static class RasterTileSerializer
    {
        /// <summary>
        /// Gets a stream que see <see cref="TileStreamFormat"/> to serialize the tile.
        /// </summary>
        /// <param name="tile">The <see cref="Tile"/> to serialize.</param>
        /// <returns>The stream serialized of the given tile.</returns>
        public static byte[] Serialize(Tile tile)
        {
            // Layout is one content flag byte, then the QuadKey as a length-prefixed string, then,
            // for Alpha and then Rgb, an Int32 length followed by the bytes.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);

                TileStreamContent content = TileStreamContent.None;
                if (tile.Alpha != null)
                {
                    content |= TileStreamContent.Alpha;
                }

                if (tile.Rgb != null)
                {
                    content |= TileStreamContent.Rgb;
                }

                // Flags are written as a single byte, so every TileStreamContent value used must
                // fit in 8 bits.
                writer.Write((byte)content);
                writer.Write(tile.Index.QuadKey);

                // Alpha is written before Rgb, and Deserialize reads them in that same order.
                if (content.HasFlag(TileStreamContent.Alpha))
                {
                    writer.Write(tile.Alpha.Length);
                    writer.Write(tile.Alpha);
                }

                if (content.HasFlag(TileStreamContent.Rgb))
                {
                    writer.Write(tile.Rgb.Length);
                    writer.Write(tile.Rgb);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the tiles serialized in the given stream.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <returns>The list of the read tiles.</returns>
        public static List<Tile> Deserialize(Stream stream)
        {
            List<Tile> tiles = new List<Tile>();
            BinaryReader reader = new BinaryReader(stream);
            int nbCharRead = 0;
            while (true)
            {
                // End of stream between tiles is the normal way out of the loop; end of stream
                // inside a tile is left to the reader calls to handle.
                int encodedContent = stream.ReadByte();

                if (encodedContent == -1)
                {
                    break;
                }

                TileStreamContent content = (TileStreamContent)encodedContent;

                // A None tile is skipped once its QuadKey is read, because Serialize writes nothing
                // after None except the QuadKey.
                if (content == TileStreamContent.None)
                {
                    reader.ReadString();
                    continue;
                }

                string quadKey = reader.ReadString();
                byte[] alpha = null;
                if (content.HasFlag(TileStreamContent.Alpha))
                {
                    alpha = SerializerHelper.ReadBytesArrayFromStream(stream, out nbCharRead);
                }

                byte[] rgb = null;
                if (content.HasFlag(TileStreamContent.Rgb))
                {
                    rgb = SerializerHelper.ReadBytesArrayFromStream(stream, out nbCharRead);
                }

                // The Tile constructor takes rgb before alpha, which is the opposite of the stream
                // order.
                Tile tile = new Tile(new TileIndex(quadKey), rgb, alpha);
                tiles.Add(tile);
            }

            return tiles;
        }
    }
}
