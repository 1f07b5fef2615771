/*
 * Writes one UTF-8 text line per result line, built from its kind, concept, keys and values in
 * that order, with a ';' before each section after the kind. A value difference gives a line such
 * as "KIND;Concept;Id:1;Label:a:b", while an "all elements" line stops after the concept.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanlavik.PV.Sync.Comparer.Writer
{
    /// <summary>
    /// Writer de FDE JSON which writes a line by instance of difference in flat text
    /// </summary>
    public sealed class JsonFDEComparerResultFlatTextWriter : IJsonFDEComparerResultWriter
    {
        public JsonFDEComparerResult Data { get; set; }

        public void Write(Stream stream)
        {
            // The final true leaves the caller's stream open after the StreamWriter is disposed;
            // 512 is the buffer size.
            using (StreamWriter stringWriter = new StreamWriter(stream, Encoding.UTF8, 512, true))
            {
                foreach (JsonFDEComparerResultLine line in Data.Lines)
                {
                    StringBuilder sb = new StringBuilder();

                    JsonFDEComparerResultLine.AppendKind(line, sb);
                    JsonFDEComparerResultLine.AppendConcept(line, sb);
                    JsonFDEComparerResultLine.AppendKeys(line, sb);
                    JsonFDEComparerResultLine.AppendValues(line, sb);

                    stringWriter.WriteLine(sb.ToString());
                }
            }
        }
    }
}
