// Stand-in for the maker's framework class Lanlavik.IC.Core.IO.CSVDataWriter: writes a delimited text file, its column
// names on the first line, then one line a record; a field holding the separator, a quote or a line break is quoted
// (its quotes doubled).
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Lanlavik.IC.Core.IO
{
    public class CSVDataWriter : IDisposable
    {
        private readonly string[] _columnNames;
        private StreamWriter _writer;

        /// <summary>Creates (or replaces) the file; the column names are written with the first record.</summary>
        public CSVDataWriter(string path, string[] columnNames, CultureInfo culture)
        {
            Path = path;
            Culture = culture ?? CultureInfo.InvariantCulture;
            _columnNames = columnNames ?? new string[0];
            _writer = new StreamWriter(path, false, System.Text.Encoding.UTF8);
        }

        /// <summary>The file written.</summary>
        public string Path { get; }

        /// <summary>The culture the file is written in.</summary>
        public CultureInfo Culture { get; }

        /// <summary>The separator of the fields.</summary>
        public char FieldSeparator { get; set; } = ',';

        public bool IsClosed => _writer == null;

        private bool _headerWritten;

        /// <summary>Writes a record (its fields in the columns' order).</summary>
        public void Write(string[] fields)
        {
            if (_writer == null)
                throw new ObjectDisposedException(nameof(CSVDataWriter));
            if (!_headerWritten)
            {
                _headerWritten = true;
                if (_columnNames.Length > 0)
                    _writer.WriteLine(Line(_columnNames));
            }
            _writer.WriteLine(Line(fields ?? new string[0]));
        }

        private string Line(string[] fields)
        {
            return string.Join(FieldSeparator.ToString(), fields.Select(Quote));
        }

        private string Quote(string field)
        {
            field = field ?? string.Empty;
            if (field.IndexOf(FieldSeparator) >= 0 || field.IndexOf('"') >= 0 || field.IndexOf('\n') >= 0 || field.IndexOf('\r') >= 0)
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            return field;
        }

        /// <summary>Writes what is left (the column names of a file with no record) and closes the file.</summary>
        public void Close()
        {
            if (_writer == null)
                return;
            if (!_headerWritten && _columnNames.Length > 0)
            {
                _headerWritten = true;
                _writer.WriteLine(Line(_columnNames));
            }
            _writer.Dispose();
            _writer = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
