// Stand-in for Lanlavik.Reporting.Data.DocumentPackage: the data of the reports printed in one step.
// The stand-in keeps, for each report, the values of its unique fields and the tables of its iterations; the rendering
// is not part of it, so the stream it writes is the data itself (a DataSet as XML per report).
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Lanlavik.Reporting.Data
{
    public class DocumentPackage
    {
        /// <summary>Reports in the order they were printed: name and data.</summary>
        public List<KeyValuePair<string, DataSet>> Reports { get; } = new List<KeyValuePair<string, DataSet>>();

        public Stream ToStream()
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            foreach (var report in Reports)
            {
                report.Value.DataSetName = report.Key;
                report.Value.WriteXml(writer, XmlWriteMode.WriteSchema);
            }
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
