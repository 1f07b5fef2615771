/*
 * Writes the result as indented JSON, grouping lines first by kind and then by concept. Each
 * concept maps to an array of strings holding a line's keys and values.
 */
using Lanlavik.PV.Common.Mobility.Json;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Sync.Comparer.Writer
{
  /// <summary>
  /// Writer de FDE JSON which writes result following the kind and concept: 
  /// {
  ///   "kind1":{
  ///     "concept1":[";propName1:1,propName2:abc"]
  ///   }
  /// }
  /// </summary>
  public sealed class JsonFDEComparerResultJsonWriter : IJsonFDEComparerResultWriter
  {
    public JsonFDEComparerResult Data { get; set; }

    public void Write(Stream stream)
    {
      // leaveOpen is true, so disposing the writers flushes output without closing the caller's
      // stream.
      using (StreamWriter stringWriter = new StreamWriter(stream, Encoding.UTF8, 512, true))
      {
        using (JsonTextWriter writer = new JsonTextWriter(stringWriter))
        {
          writer.Formatting = Formatting.Indented;

          writer.WriteStartObject();

          // Distinct keeps first-seen order, so kinds appear in the order their first line was
          // added.
          foreach (string kind in Data.Lines.Select(line => line.Kind).Distinct())
          {
            writer.WritePropertyName(kind);

            // This is a lazy query that is enumerated again for each concept, rescanning all lines
            // each time.
            IEnumerable<JsonFDEComparerResultLine> kindLines = Data.Lines.Where(line => line.Kind == kind);

            IEnumerable<string> concepts = kindLines.Select(line => line.Concept).Distinct();

            writer.WriteStartObject();

            foreach (string concept in concepts)
            {
              writer.WritePropertyName(concept);

              IEnumerable<JsonFDEComparerResultLine> conceptLines = kindLines.Where(item => item.Concept == concept);

              writer.WriteStartArray();

              foreach (JsonFDEComparerResultLine conceptLine in conceptLines)
              {
                StringBuilder valueSb = new StringBuilder();

                JsonFDEComparerResultLine.AppendKeys(conceptLine, valueSb);
                JsonFDEComparerResultLine.AppendValues(conceptLine, valueSb);

                // Because AppendKeys begins with ';', each string starts with ';'. A line with no
                // keys and no values, such as an "all elements" line, becomes an empty string.
                writer.WriteValue(valueSb.ToString());
              }

              writer.WriteEndArray();
            }

            writer.WriteEndObject();
          }

          writer.WriteEndObject();
        }
      }
    }
  }
}
