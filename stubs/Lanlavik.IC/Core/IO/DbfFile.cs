// Stand-in for the maker's framework class Lanlavik.IC.Core.IO.DbfFile: a dBASE table (the attributes of a shapefile)
// opened by its path; its fields are read by NetTopologySuite's DBF reader (NetTopologySuite.IO.Esri.Shapefile).
using System;
using System.Collections.Generic;
using System.IO;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace Lanlavik.IC.Core.IO
{
    public class DbfFile : IDisposable
    {
        private DbfReader _reader;

        /// <summary>Opens the table; a missing or unreadable file throws an <see cref="IOException"/>.</summary>
        public void Open(string path, DbfFileMode mode)
        {
            if (mode != DbfFileMode.Read)
                throw new NotSupportedException("Only the reading of a DBF table is supported.");
            Close();
            _reader = new DbfReader(path);
        }

        /// <summary>The fields (columns) of the table opened, in their order; none when no table is open.</summary>
        public IReadOnlyList<DbfField> Fields
        {
            get { return _reader == null ? (IReadOnlyList<DbfField>)Array.Empty<DbfField>() : _reader.Fields; }
        }

        /// <summary>Closes the table opened, if any.</summary>
        public void Close()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
