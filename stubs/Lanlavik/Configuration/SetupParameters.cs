// Stand-in for the maker's framework class Lanlavik.Configuration.SetupParameters: the setup settings of the installed
// client, read from the settings file (SettingsFile: LANLAVIK_CLIENT_SETTINGS or lanlavik.client.json beside the
// program), section "Client"; the service side's settings in Service.
using System;
using System.IO;
using System.Text.Json;

namespace Lanlavik.Configuration
{
    public class SetupParameters
    {
        private static SetupParameters _default;
        private static string _defaultFile;

        /// <summary>The settings file of the client.</summary>
        public static string SettingsFile { get; set; } =
            Environment.GetEnvironmentVariable("LANLAVIK_CLIENT_SETTINGS") ?? Path.Combine(AppContext.BaseDirectory, "lanlavik.client.json");

        /// <summary>The settings of the current settings file (read again when the file setting changes).</summary>
        public static SetupParameters Default
        {
            get
            {
                string file = SettingsFile;
                if (_default == null || _defaultFile != file)
                {
                    _default = Load(file);
                    _defaultFile = file;
                }
                return _default;
            }
        }

        public ClientSetupParameters Client { get; private set; } = new ClientSetupParameters();

        public ServiceSetupParameters Service { get; set; } = new ServiceSetupParameters();

        /// <summary>The root of the settings file; an absent file reads as empty settings.</summary>
        public static JsonElement ReadSettings(string file)
        {
            if (!File.Exists(file))
                return JsonDocument.Parse("{}").RootElement;
            return JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        }

        private static SetupParameters Load(string file)
        {
            var parameters = new SetupParameters();
            if (ReadSettings(file).TryGetProperty("Client", out JsonElement client))
            {
                parameters.Client = client.Deserialize<ClientSetupParameters>() ?? new ClientSetupParameters();
            }
            return parameters;
        }
    }
}
