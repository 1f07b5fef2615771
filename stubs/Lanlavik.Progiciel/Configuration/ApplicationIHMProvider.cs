// Stand-in for the maker's framework class Lanlavik.Progiciel.Configuration.ApplicationIHMProvider: stores the settings of
// the client's interface per user, one JSON file a settings group in the application files folder
// (SetupParameters.Default.Client.ApplicationParamsDirectoryPath).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Text.Json;
using Lanlavik.Configuration;

namespace Lanlavik.Progiciel.Configuration
{
    public class ApplicationIHMProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; } = "Lanlavik";

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? nameof(ApplicationIHMProvider) : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            Dictionary<string, string> stored = Read(context);
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                if (stored.TryGetValue(property.Name, out string serialized))
                {
                    value.SerializedValue = serialized;
                }
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            Dictionary<string, string> stored = Read(context);
            foreach (SettingsPropertyValue value in collection)
            {
                if (value.PropertyValue == null)
                    stored.Remove(value.Name);
                else
                    stored[value.Name] = (string)value.SerializedValue;
                value.IsDirty = false;
            }
            string file = FileOf(context);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(stored));
        }

        private static Dictionary<string, string> Read(SettingsContext context)
        {
            string file = FileOf(context);
            return File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private static string FileOf(SettingsContext context)
        {
            return Path.Combine(SetupParameters.Default.Client.ApplicationParamsDirectoryPath, (string)context["GroupName"] + ".json");
        }
    }
}
