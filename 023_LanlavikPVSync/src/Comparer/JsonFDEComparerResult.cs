/*
 * Collects comparison differences as lines, each holding a fixed French kind label, the element's
 * type name as concept, and optionally formatted keys and values. JsonFDEComparer fills it through
 * the Add methods, and WriteTo passes the collected lines to the writer the factory returned at
 * construction. The static Append helpers on JsonFDEComparerResultLine build the ';'- and
 * ','-separated text that both writers emit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Sync.Comparer.Writer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace Lanlavik.PV.Sync.Comparer
{
    public sealed class JsonFDEComparerResult
    {
        public List<JsonFDEComparerResultLine> Lines { get; } = new List<JsonFDEComparerResultLine>();

        /// <summary>
        /// Obtained once in the constructor; WriteTo points its Data at this result before each
        /// write.
        /// </summary>
        private IJsonFDEComparerResultWriter _writer;

        public JsonFDEComparerResult()
        {
            _writer = JsonFDEComparerResultWriterFactory.GetWriter();
        }

        /// <summary>
        /// Uses the short type name without namespace, so types sharing a name share one concept
        /// group.
        /// </summary>
        private static string GetConcept(object element)
        {
            return element.GetType().Name;
        }

        /// <summary>
        /// Keys are taken from element1 only, while values record the differing properties of both
        /// elements.
        /// </summary>
        public void AddValuesNotEqualMessage(object element1, object element2, List<PropertyInfo> keysPropInfo, List<PropertyInfo> notEqualValuesPropInfo)
        {
            JsonFDEComparerResultLine line = new JsonFDEComparerResultLine
            {
                Kind = "VALEURS DIFFERENTES DANS LES 2 FICHIERS",
                Concept = GetConcept(element1)
            };

            line.SetKeys(element1, keysPropInfo);
            line.SetValues(element1, element2, notEqualValuesPropInfo);

            Lines.Add(line);
        }

        public void AddElementAddedMessage(object element, List<PropertyInfo> keysPropInfo)
        {
            JsonFDEComparerResultLine line = new JsonFDEComparerResultLine
            {
                Kind = "ELEMENT NON PRESENT DANS LE FICHIER REFERENCE",
                Concept = GetConcept(element)
            };

            line.SetKeys(element, keysPropInfo);
            Lines.Add(line);
        }

        public void AddElementRemovedMessage(object element, List<PropertyInfo> keysPropInfo)
        {
            JsonFDEComparerResultLine line = new JsonFDEComparerResultLine
            {
                Kind = "ELEMENT NON PRESENT DANS LE FICHIER A COMPARER",
                Concept = GetConcept(element)
            };

            line.SetKeys(element, keysPropInfo);
            Lines.Add(line);
        }

        /// <summary>
        /// No keys or values are set on the "all elements" lines, so writers output only their kind
        /// and concept.
        /// </summary>
        public void AddAllElementsAddedMessage(object element)
        {
            JsonFDEComparerResultLine line = new JsonFDEComparerResultLine
            {
                Kind = "TOUS LES ELEMENTS DE LA LISTE NE SONT PAS PRESENTS DANS LE FICHIER DE REFERENCE",
                Concept = GetConcept(element)
            };

            Lines.Add(line);
        }

        public void AddAllElementsRemovedMessage(object element)
        {
            JsonFDEComparerResultLine line = new JsonFDEComparerResultLine
            {
                Kind = "TOUS LES ELEMENTS DE LA LISTE NE SONT PAS PRESENTS DANS LE FICHIER A COMPARER",
                Concept = GetConcept(element)
            };

            Lines.Add(line);
        }

        /// <summary>
        /// The writers shown open the stream with leaveOpen set, so the caller still owns the
        /// stream after writing.
        /// </summary>
        public void WriteTo(Stream stream)
        {
            _writer.Data = this;
            _writer.Write(stream);
        }
    }

    public class JsonFDEComparerResultLine
    {
        public List<string> Keys { get; set; } = new List<string>();
        public List<string> Values { get; set; } = new List<string>();
        public string Kind { get; set; }
        public string Concept { get; set; }

        /// <summary>
        /// Writes no separator, so it must come first; the other Append helpers each begin with
        /// ';'.
        /// </summary>
        public static void AppendKind(JsonFDEComparerResultLine line, StringBuilder sb)
        {
            sb.Append(line.Kind);
        }

        public static void AppendConcept(JsonFDEComparerResultLine line, StringBuilder sb)
        {
            AppendSeparator(sb);
            sb.Append(line.Concept);
        }

        /// <summary>
        /// Empty keys add nothing, not even the separator. Keys ["Id:1","Code:A"] produce
        /// ";Id:1,Code:A".
        /// </summary>
        public static void AppendKeys(JsonFDEComparerResultLine line, StringBuilder sb)
        {
            if (line.Keys.Count <= 0)
                return;

            AppendSeparator(sb);

            int i = 0;

            foreach (string key in line.Keys)
            {
                sb.Append(key);

                // A comma goes between items but not after the last one.
                if (i < line.Keys.Count - 1)
                    AppendKeyValueSeparator(sb);

                i++;
            }
        }

        public static void AppendValues(JsonFDEComparerResultLine line, StringBuilder sb)
        {
            if (line.Values.Count <= 0)
                return;

            AppendSeparator(sb);

            int i = 0;

            foreach (string value in line.Values)
            {
                sb.Append(value);

                if (i < line.Values.Count - 1)
                    AppendKeyValueSeparator(sb);

                i++;
            }
        }

        public void SetValues(object element1, object element2, List<PropertyInfo> notEqualValuesPropInfo)
        {
            foreach (PropertyInfo notEqualPropInfo in notEqualValuesPropInfo)
            {
                // The format is name:compared:reference, with null shown as NULL; a Label of "a"
                // against null gives "Label:a:NULL". Values are formatted with the current
                // culture.
                Values.Add(string.Format(CultureInfo.CurrentCulture, "{0}:{1}:{2}", notEqualPropInfo.Name, notEqualPropInfo.GetValue(element1) ?? "NULL", notEqualPropInfo.GetValue(element2) ?? "NULL"));
            }
        }

        public void SetKeys(object element1, List<PropertyInfo> keysPropInfo)
        {
            foreach (PropertyInfo keyPropInfo in keysPropInfo)
            {
                // Each key becomes name:value, for example "Id:1", with null shown as NULL.
                Keys.Add(string.Format(CultureInfo.CurrentCulture, "{0}:{1}", keyPropInfo.Name, keyPropInfo.GetValue(element1) ?? "NULL"));
            }
        }

        private static void AppendSeparator(StringBuilder sb)
        {
            sb.Append(";");
        }

        private static void AppendKeyValueSeparator(StringBuilder sb)
        {
            sb.Append(",");
        }
    }
}
