// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.BinaryFieldStream: a binary column of the current row
// of a reader, read as a stream; the owner (the reader, its command...) is disposed with the stream.
using System;
using System.IO;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public sealed class BinaryFieldStream : Stream
    {
        private readonly Stream _field;
        private readonly IDisposable _owner;

        public BinaryFieldStream(SqlDataReader reader, int ordinal, IDisposable owner)
        {
            _field = reader.GetStream(ordinal);
            _owner = owner;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => _field.Read(buffer, offset, count);

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _field.Dispose();
                _owner?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
