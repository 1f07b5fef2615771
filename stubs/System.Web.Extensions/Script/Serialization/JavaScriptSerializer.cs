// Stand-in for the .NET Framework class System.Web.Script.Serialization.JavaScriptSerializer (not in .NET): hands on to
// Newtonsoft.Json. Like the original, dates are written as "\/Date(ms)\/" and the depth/length limits are kept.
using Newtonsoft.Json;

namespace System.Web.Script.Serialization
{
    public class JavaScriptSerializer
    {
        public int MaxJsonLength { get; set; } = 2097152;

        public int RecursionLimit { get; set; } = 100;

        private JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
            MaxDepth = RecursionLimit
        };

        public string Serialize(object obj)
        {
            string json = JsonConvert.SerializeObject(obj, Settings);
            if (json.Length > MaxJsonLength)
                throw new InvalidOperationException("The length of the JSON string exceeds MaxJsonLength.");
            return json;
        }

        public T Deserialize<T>(string input)
        {
            if (input != null && input.Length > MaxJsonLength)
                throw new ArgumentException("The length of the JSON string exceeds MaxJsonLength.");
            return JsonConvert.DeserializeObject<T>(input, Settings);
        }

        public object DeserializeObject(string input)
        {
            return Deserialize<object>(input);
        }
    }
}
