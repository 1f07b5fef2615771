using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanlavik.PV.Common.Third.Company;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Class that represents a stream of companies.
    /// </summary>
    /// <T201505.0050/>
    public class CompanyStream : MemoryStream
    {
        #region Private members

        /// <summary>
        /// This holds the unread tail of a record that did not fit in the previous caller buffer;
        /// it is drained before any new company is serialized.
        /// </summary>
        private MemoryStream _nextStreamToWrite;
        private readonly IList<Common.Third.Company.Company> _companies;
        private long _totalBytesRead;
        /// <summary>
        /// Counts companies already serialized; once it reaches the list count and the pending tail
        /// is empty, Read returns 0.
        /// </summary>
        private int _nbCompaniesWritten;
        #endregion Private members

        #region Public properties

        /// <summary>
        /// Gets the companies.
        /// </summary>
        /// <value>
        /// The companies.
        /// </value>
        public IList<Common.Third.Company.Company> Companies
        {
            get { return _companies; }
        }


        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyStream"/> class.
        /// </summary>
        /// <param name="companies">The companies.</param>
        public CompanyStream(IList<Common.Third.Company.Company> companies)
        {
            _companies = companies;
            _totalBytesRead = 0;
            _nbCompaniesWritten = 0;
        }

        #endregion Constructors

        #region Overrides of MemoryStream

        /// <summary>
        /// Reads a block of bytes from the stream and writes the data in a given buffer.
        /// </summary>
        /// <param name="buffer">When this method returns, contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>
        /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int nbBytesRead = 0;

            // The pending tail is served first so that bytes reach the caller in stream order
            // across Read calls.
            if (_nextStreamToWrite != null)
            {
                int nbBytesToRead = Convert.ToInt32(_nextStreamToWrite.Length);

                if (nbBytesToRead <= count)
                {
                    // Its Length is taken as the remaining count because every pending stream is
                    // built with its position at zero and read only once.
                    _nextStreamToWrite.Read(buffer, offset, nbBytesToRead);
                    nbBytesRead += nbBytesToRead;
                    _nextStreamToWrite.Close();
                    _nextStreamToWrite = null;
                }
                else
                {
                    _nextStreamToWrite.Read(buffer, offset, count);
                    // The remaining bytes are re-wrapped from offset count, so the next call again
                    // starts at position zero; for example, a 100-byte tail read with count 40
                    // leaves a 60-byte tail.
                    _nextStreamToWrite = new MemoryStream(_nextStreamToWrite.ToArray(), count, nbBytesToRead - count);
                    nbBytesRead = count;
                }
            }

            // Companies are serialized one at a time only as buffer space is needed, so the whole
            // list is never held in serialized form.
            while (nbBytesRead < count && _nbCompaniesWritten < _companies.Count)
            {
                byte[] content = CompanySerializer.Serialize(_companies[_nbCompaniesWritten]);
                
                // A record that exactly fills the remaining space takes the else branch and leaves
                // an empty pending stream; the next call drains it as zero bytes.
                if (content.Length < count - nbBytesRead)
                {
                    Array.Copy(content, 0, buffer, offset + nbBytesRead, content.Length);
                    nbBytesRead += content.Length;
                }
                else
                {
                    Array.Copy(content, 0, buffer, offset + nbBytesRead, count - nbBytesRead);
                    // The split part of the record is kept for the next Read call, which returns
                    // it before moving to the next company.
                    _nextStreamToWrite = new MemoryStream(content, count - nbBytesRead, content.Length - (count - nbBytesRead));
                    nbBytesRead = count;
                }

                _nbCompaniesWritten++;
            }

            // Position reports the running total of bytes handed out, since the stream cannot
            // seek.
            _totalBytesRead += nbBytesRead;
            return nbBytesRead;
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <returns>
        /// Always true.
        /// </returns>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <returns>
        /// Always false.
        /// </returns>
        public override bool CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <returns>
        /// Always false.
        /// </returns>
        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            throw new NotSupportedException("This stream does not support writing.");
        }

        /// <summary>
        /// Overriden.
        /// </summary>
        public override long Length
        {
            // The total size is known only after every company is serialized, so Length is not
            // available.
            get { throw new NotSupportedException("This stream does not support the Length property."); }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        public override long Position
        {
            get { return _totalBytesRead; }
            set { throw new NotSupportedException("This stream does not support the setting the Position property."); }
        }

        /// <summary>
        /// Overriden.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin loc)
        {
            throw new NotSupportedException("This stream does not support seeking.");
        }

        /// <summary>
        /// Overriden.
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("This stream does not support setting the Length.");
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("This stream does not support writing.");
        }

        #endregion Overrides of MemoryStream
    }
}
