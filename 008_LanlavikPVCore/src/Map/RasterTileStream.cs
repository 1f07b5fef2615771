/*
 * Turns a list of Tile objects into a forward-only stream you can read from. Each Read serializes
 * tiles in list order with RasterTileSerializer and copies their bytes back to back into the
 * caller's buffer. When a tile does not fit, its unsent tail is kept in _nextStreamToWrite and
 * goes out first on the next Read. Seeking, writing, flushing and setting the length or position
 * throw.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Rasters;
using System.IO;

namespace Lanlavik.PV.Core.Map
{
    public class RasterTileStream : Stream
    {

        public RasterTileStream(IList<Tile> tiles)
        {
            _tiles = tiles;
            _totalBytesRead = 0;
            _nbTileWritten = 0;

        }

        /// <summary>
        /// Unsent tail of the last tile that overflowed a buffer; null when nothing is pending.
        /// </summary>
        private MemoryStream _nextStreamToWrite;
        private IList<Tile> _tiles;
        private long _totalBytesRead;
        /// <summary>
        /// Index of the next tile to serialize; every tile before it has already been handed out in
        /// full or in part.
        /// </summary>
        private int _nbTileWritten;

        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;

            // Pending bytes are copied before any new tile so that tile bytes stay in order across
            // calls.
            if (_nextStreamToWrite != null)
            {
                int nextStreamLength = Convert.ToInt32(_nextStreamToWrite.Length);
                if (nextStreamLength <= count)
                {
                    _nextStreamToWrite.Read(buffer, offset, nextStreamLength);
                    bytesRead += nextStreamLength;

                    _nextStreamToWrite.Close();
                    _nextStreamToWrite = null;
                }
                else
                {
                    // Only count bytes fit; the rest is wrapped in a new stream that starts at
                    // count. For example, a 150-byte tail with count 100 leaves a 50-byte stream.
                    _nextStreamToWrite.Read(buffer, offset, count);
                    _nextStreamToWrite = new MemoryStream(_nextStreamToWrite.ToArray(), count, nextStreamLength - count);
                    bytesRead = count;
                }
            }

            while (bytesRead < count && _nbTileWritten < _tiles.Count)
            {
                Tile currentTile = _tiles[_nbTileWritten];
                byte[] toWrite = RasterTileSerializer.Serialize(currentTile);

                // The test is strictly less than: a tile that exactly fills the remaining space
                // takes the else branch and leaves an empty pending stream, which the next Read
                // drains as zero bytes.
                if (toWrite.Length < count - bytesRead)
                {
                    Array.Copy(toWrite, 0, buffer, offset + bytesRead, toWrite.Length);
                    bytesRead += toWrite.Length;
                }
                else
                {
                    Array.Copy(toWrite, 0, buffer, offset + bytesRead, count - bytesRead);
                    // Example: count 100, 30 bytes already filled, a 150-byte tile: 70 bytes are
                    // copied and the remaining 80 are kept for the next Read.
                    _nextStreamToWrite = new MemoryStream(toWrite, count - bytesRead, toWrite.Length - count + bytesRead);
                    bytesRead = count;
                }

                _nbTileWritten++;
            }

            _totalBytesRead += bytesRead;
            // Once every tile is serialized and nothing is pending, this returns 0, which callers
            // read as the end of the stream.
            return bytesRead;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new Exception("This stream does not support writing.");
        }

        public override long Length
        {
            get { throw new Exception("This stream does not support the Length property."); }
        }

        public override long Position
        {
            get
            {
                // Counts the bytes handed out so far, so it moves forward even though the stream
                // cannot seek.
                return _totalBytesRead;
            }
            set
            {
                throw new Exception("This stream does not support the setting the Position property.");
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new Exception("This stream does not support seeking.");
        }

        public override void SetLength(long value)
        {
            throw new Exception("This stream does not support setting the Length.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new Exception("This stream does not support writing.");
        }
    }
}
