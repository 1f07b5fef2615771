// Stand-in for Lanlavik.Reporting.Data.DocumentPackage: the data of the reports printed in one step.
// The stand-in keeps, for each report, the values of its unique fields and the tables of its iterations; the rendering
// is not part of it, so the stream it writes is the data itself: per report, its name and the length of its data, then
// the data (a DataSet as XML with its schema), which FromStream reads back.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Lanlavik.Reporting.Data
{
    public class DocumentPackage
    {
        /// <summary>Reports in the order they were printed: name and data.</summary>
        public List<KeyValuePair<string, DataSet>> Reports { get; } = new List<KeyValuePair<string, DataSet>>();

        public Stream ToStream()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            foreach (var report in Reports)
            {
                report.Value.DataSetName = report.Key;
                var data = new MemoryStream();
                report.Value.WriteXml(data, XmlWriteMode.WriteSchema);
                writer.Write(report.Key ?? string.Empty);
                writer.Write(data.Length);
                writer.Write(data.ToArray());
            }
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>The package a stream written by <see cref="ToStream"/> holds, read from the given offset to its end.</summary>
        public static DocumentPackage FromStream(Stream stream, long offset)
        {
            var package = new DocumentPackage();
            var buffer = new MemoryStream();
            if (stream.CanSeek)
            {
                stream.Seek(offset, SeekOrigin.Begin);
            }
            else
            {
                for (long skipped = 0; skipped < offset && stream.ReadByte() != -1; skipped++)
                {
                }
            }
            stream.CopyTo(buffer);
            buffer.Position = 0;
            using (var reader = new BinaryReader(buffer, Encoding.UTF8))
            {
                while (buffer.Position < buffer.Length)
                {
                    string name = reader.ReadString();
                    long length = reader.ReadInt64();
                    var data = new DataSet();
                    data.ReadXml(new MemoryStream(reader.ReadBytes((int)length)), XmlReadMode.ReadSchema);
                    package.Reports.Add(new KeyValuePair<string, DataSet>(name, data));
                }
            }
            return package;
        }
    }
}
