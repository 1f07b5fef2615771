/*
 * Converts reports to and from a binary form and exposes a list of reports as a read-only stream.
 * Each record starts with a flag byte saying which optional parts follow, then the Id, then those
 * parts in a fixed order. Deserialize reads records back to back with the same flags and the same
 * order, so the two methods must change together. ReportStream serializes its reports lazily as
 * Read is called, producing the concatenated records Deserialize consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Core.Printing.Report
{
    public static class ReportSerializer
    {
        public static byte[] Serialize( Common.Printing.Report.Report report )
        {
            var memoryStream = new MemoryStream();
            // Flags start empty and gain one bit per optional part; NoIdentity is set when Version
            // is null, and it drops FileName, kind, Version and Order from the record.
            var flags = ReportStreamContent.None;

            var binaryWriter = new BinaryWriter( memoryStream );

            if( report.IfmBinary != null )
            {
                flags |= ReportStreamContent.IfmStream;
            }

            if( report.Name != null )
            {
                flags |= ReportStreamContent.Name;
            }

            if( report.NameResourceId != null )
            {
                flags |= ReportStreamContent.NameResourceId;
            }

            if( report.Version == null )
            {
                flags |= ReportStreamContent.NoIdentity;
            }

            // Example: a report with a Name, no Version and no IfmBinary gets Name|NoIdentity and
            // is written as the flag byte, the int 16, the 16 Id bytes, then the Name string.
            binaryWriter.Write( ( byte ) flags );

            // Guid.ToByteArray always returns 16 bytes, so this length prefix is always 16.
            binaryWriter.Write( report.Id.ToByteArray().Length );
            binaryWriter.Write( report.Id.ToByteArray() );

            if( ( flags & ReportStreamContent.Name ) == ReportStreamContent.Name )
            {
                binaryWriter.Write( report.Name );
            }

            if( ( flags & ReportStreamContent.NameResourceId ) == ReportStreamContent.NameResourceId )
            {
                binaryWriter.Write( report.NameResourceId );
            }

            if( ( flags & ReportStreamContent.NoIdentity ) != ReportStreamContent.NoIdentity )
            {
                // BinaryWriter throws on a null string, so a report that has a Version must also
                // have a FileName.
                binaryWriter.Write( report.FileName );
                // The kind is narrowed to one byte to match the single ReadByte in Deserialize, so
                // its values must fit in a byte.
                binaryWriter.Write( ( byte ) report.PrintingDataKind );
                binaryWriter.Write( report.Version );
                binaryWriter.Write( report.Order );
            }

            if( ( flags & ReportStreamContent.IfmStream ) == ReportStreamContent.IfmStream )
            {
                binaryWriter.Write( ( int ) report.IfmBinary.Length );
                binaryWriter.Write( report.IfmBinary.ToArray() );
            }

            return memoryStream.ToArray();
        }

        public static ReportCollection Deserialize( Stream stream )
        {
            var result = new ReportCollection();

            // The reader shares the stream with the direct ReadByte calls, so both advance the
            // same position in the order Serialize wrote.
            var reader = new BinaryReader( stream );

            int bytesRead;

            do
            {
                // At end of stream the flag read returns -1 and the loop ends with the records
                // read so far; an empty stream gives an empty collection.
                var read = stream.ReadByte();

                if( read == -1 )
                {
                    break;
                }

                var flags = ( ReportStreamContent ) read;

                var report = new Common.Printing.Report.Report
                {
                    Id = new Guid( SerializerHelper.ReadBytesArrayFromStream( stream, out bytesRead ) ),
                };

                if( ( flags & ReportStreamContent.Name ) == ReportStreamContent.Name )
                {
                    report.Name = reader.ReadString();
                }
                if( ( flags & ReportStreamContent.NameResourceId ) == ReportStreamContent.NameResourceId )
                {
                    report.NameResourceId = reader.ReadString();
                }

                // Mirrors Serialize: when NoIdentity is set, FileName, kind, Version and Order
                // keep their defaults.
                if( ( flags & ReportStreamContent.NoIdentity ) != ReportStreamContent.NoIdentity )
                {
                    report.FileName = reader.ReadString();
                    report.PrintingDataKind = ( PrintingDataKind) stream.ReadByte() ;
                    report.Version = reader.ReadString();
                    report.Order = reader.ReadInt32();
                }

                if( ( flags & ReportStreamContent.IfmStream ) == ReportStreamContent.IfmStream )
                {
                    report.IfmBinary = new MemoryStream( SerializerHelper.ReadBytesArrayFromStream( stream, out bytesRead ) );
                }

                // The loop repeats while the last SerializerHelper call reported a nonzero
                // bytesRead.
                result.Add( report );
            } while( bytesRead != 0 );

            return result;
        }
    }

    /// <summary>
    /// A forward-only stream that serializes one report at a time as the caller reads, without
    /// building the whole byte array up front.
    /// </summary>
    public class ReportStream : MemoryStream
    {
        private readonly IList<Common.Printing.Report.Report> _reports;

        /// <summary>
        /// Unread tail of a report that did not fit in the previous buffer; null when nothing is
        /// pending.
        /// </summary>
        private MemoryStream _nextStreamToWrite;
        private long _totalBytesRead;
        /// <summary>
        /// Index of the next report to serialize; it advances even when only part of that report
        /// fit.
        /// </summary>
        private int _nbReportWritten;

        public ReportStream( IList<Common.Printing.Report.Report> reports )
        {
            _reports = reports;
            _totalBytesRead = 0;
            _nbReportWritten = 0;
        }

        /// <summary>
        /// Fills the buffer first from the pending tail, then from newly serialized reports. It
        /// returns less than count only once the reports run out, and 0 when nothing is left.
        /// </summary>
        public override int Read( byte[] buffer, int offset, int count )
        {
            int nbByteRead = 0;

            if( _nextStreamToWrite != null )
            {
                //if there is a serialized report waiting to be written
                int nextStreamLength = Convert.ToInt32( _nextStreamToWrite.Length );
                // Example: with count 100, a 150-byte tail copies 100 bytes and keeps a new
                // 50-byte stream, while a 40-byte tail is copied whole and the loop fills the
                // other 60.
                if( nextStreamLength <= count )
                {
                    //if the buffer has enough space we write all the stream
                    _nextStreamToWrite.Read( buffer, offset, nextStreamLength );
                    nbByteRead += nextStreamLength;
                    _nextStreamToWrite.Close();
                    _nextStreamToWrite = null;
                }
                else
                {
                    //we write only %count bytes
                    _nextStreamToWrite.Read( buffer, offset, count );
                    _nextStreamToWrite = new MemoryStream( _nextStreamToWrite.ToArray(), count, nextStreamLength - count );
                    nbByteRead = count;
                }
            }

            while( nbByteRead < count && _nbReportWritten < _reports.Count )
            {
                //while we haven't fulfill the buffer and that there are still Report to serialize

                byte[] serializedReport = ReportSerializer.Serialize( _reports[ _nbReportWritten ] );

                if( serializedReport.Length < ( count - nbByteRead ) )
                {
                    //there is enough space to write the serialized report
                    Array.Copy( serializedReport, 0, buffer, offset + nbByteRead, serializedReport.Length );
                    nbByteRead += serializedReport.Length;
                }
                else
                {
                    //we stop at the end of it, taking the rest as a next stream
                    Array.Copy( serializedReport, 0, buffer, offset + nbByteRead, count - nbByteRead );

                    // Example: count 100 with 30 bytes used and a 90-byte report copies 70 bytes
                    // and keeps the last 20 as the pending tail.
                    _nextStreamToWrite = new MemoryStream(
                        serializedReport,
                        count - nbByteRead,
                        serializedReport.Length - ( count - nbByteRead ) );

                    nbByteRead = count;
                }
                _nbReportWritten++;
            };

            _totalBytesRead += nbByteRead;

            return nbByteRead;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Length, Seek, SetLength, Write, Flush and setting Position all throw a plain Exception;
        /// only reading forward and getting Position work.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        {
            throw new Exception( "This stream does not support writing." );
        }

        public override long Length
        {
            get
            {
                throw new Exception( "This stream does not support the Length property." );
            }
        }

        public override long Position
        {
            get
            {
                return _totalBytesRead;
            }
            set
            {
                throw new Exception( "This stream does not support the setting the Position property." );
            }
        }

        public override long Seek( long offset, System.IO.SeekOrigin loc )
        {
            throw new Exception( "This stream does not support seeking." );
        }

        public override void SetLength( long value )
        {
            throw new Exception( "This stream does not support setting the Length." );
        }

        public override void Write( byte[] buffer, int offset, int count )
        {
            throw new Exception( "This stream does not support writing." );
        }
    }
}
