using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Lanlavik.PV.Common
{
    /// <summary>JSON reading and writing with Newtonsoft.Json, on strings and streams (UTF-8).</summary>
    public static class JSONHelper
    {
        public static T Deserialize<T>(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(jsonReader);
            }
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>Writes the object to the stream, indented or not, and leaves the stream open.</summary>
        public static void Serialize(object data, Stream stream, bool indented, JsonSerializerSettings settings)
        {
            JsonSerializer serializer = JsonSerializer.CreateDefault(settings);
            serializer.Formatting = indented ? Formatting.Indented : Formatting.None;
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (JsonTextWriter jsonWriter = new JsonTextWriter(writer))
            {
                serializer.Serialize(jsonWriter, data);
                jsonWriter.Flush();
            }
        }

        /// <summary>The object from its JSON; isOk false (with the reader's message) and the type's default when the JSON cannot be read.</summary>
        public static T Deserialize<T>(string json, out bool isOk, out string errorMessage)
        {
            try
            {
                T value = JsonConvert.DeserializeObject<T>(json);
                isOk = true;
                errorMessage = null;
                return value;
            }
            catch (JsonException e)
            {
                isOk = false;
                errorMessage = e.Message;
                return default(T);
            }
        }

        /// <summary>The object written (not indented) in a new stream, flushed and set back to its start.</summary>
        public static Stream SerializeFlushAtPos0(object data, JsonSerializerSettings settings)
        {
            var stream = new MemoryStream();
            Serialize(data, stream, false, settings);
            stream.Position = 0;
            return stream;
        }

        public static string SerializeToString(object data)
        {
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>The date in ISO 8601 (yyyy-MM-ddTHH:mm:ss), as the JSON of the synchronisation writes dates; null for no date.</summary>
        public static string GetIsoFormatDate(System.DateTime? date)
        {
            return date?.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The JSON indented; the text as given when it is empty.</summary>
        public static string FormatJson(string json)
        {
            if (string.IsNullOrEmpty(json))
                return json;
            using (StringReader reader = new StringReader(json))
            using (StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                CopyIndented(reader, writer);
                return writer.ToString();
            }
        }

        /// <summary>Writes the JSON read from the first stream indented to the second (UTF-8), token by token, so that a
        /// large JSON is never held whole in memory; both streams are left open.</summary>
        public static void Prettify(Stream rawJson, Stream prettyJson)
        {
            using (StreamReader reader = new StreamReader(rawJson, Encoding.UTF8, true, 4096, true))
            using (StreamWriter writer = new StreamWriter(prettyJson, new UTF8Encoding(false), 4096, true))
            {
                CopyIndented(reader, writer);
            }
        }

        private static void CopyIndented(TextReader reader, TextWriter writer)
        {
            using (JsonTextReader jsonReader = new JsonTextReader(reader) { CloseInput = false, DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            using (JsonTextWriter jsonWriter = new JsonTextWriter(writer) { CloseOutput = false, Formatting = Formatting.Indented })
            {
                while (jsonReader.Read())
                    jsonWriter.WriteToken(jsonReader, false);
                jsonWriter.Flush();
            }
        }
    }
}
