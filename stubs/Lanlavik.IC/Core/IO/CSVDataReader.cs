// Stand-in for the maker's framework class Lanlavik.IC.Core.IO.CSVDataReader: reads a delimited text file; its first line
// holds the column names when FirstLineIsColumnNames (quoted fields allowed, their quotes doubled).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Lanlavik.IC.Core.IO
{
    public class CSVDataReader : IDisposable
    {
        private string[] _columnNames;

        public CSVDataReader(string path, CultureInfo culture)
        {
            Path = path;
            Culture = culture ?? CultureInfo.InvariantCulture;
        }

        /// <summary>The file read.</summary>
        public string Path { get; }

        /// <summary>The culture the file's values are read in.</summary>
        public CultureInfo Culture { get; }

        /// <summary>The separator of the fields.</summary>
        public char FieldSeparator { get; set; } = ',';

        /// <summary>Whether the first line holds the names of the columns.</summary>
        public bool FirstLineIsColumnNames { get; set; }

        /// <summary>The names of the columns: the fields of the first line (when it holds them; else Column1, Column2...
        /// as many as its fields); none for an empty file.</summary>
        public string[] ColumnNames
        {
            get
            {
                if (_columnNames == null)
                {
                    string firstLine;
                    using (var reader = new StreamReader(Path, Encoding.UTF8, true))
                    {
                        firstLine = reader.ReadLine();
                    }
                    List<string> fields = firstLine == null ? new List<string>() : Split(firstLine);
                    if (!FirstLineIsColumnNames)
                    {
                        for (int i = 0; i < fields.Count; i++)
                            fields[i] = "Column" + (i + 1).ToString(CultureInfo.InvariantCulture);
                    }
                    _columnNames = fields.ToArray();
                }
                return _columnNames;
            }
        }

        /// <summary>Ends the reading: the names read are dropped (the file is only open while they are read).</summary>
        public void Close()
        {
            _columnNames = null;
        }

        public void Dispose()
        {
            Close();
        }

        private List<string> Split(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        field.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == FieldSeparator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
