// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.ConfigDeployment: the client
// configurations installed, read from the client settings file (SetupParameters.SettingsFile), array
// "InstalledClientConfigurations" of { ConfigurationName, ConfigurationType, DefaultMachineAddress, RadicalApplication }.
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanlavik.Configuration;

namespace Lanlavik.ServiceModel.Configuration
{
    public static class ConfigDeployment
    {
        /// <summary>The configurations installed for that application radical (all when it is empty).</summary>
        public static InstalledClientConfigurationsCollection GetInstalledClientConfigurations(string radicalApplication)
        {
            var result = new InstalledClientConfigurationsCollection();
            JsonElement settings = SetupParameters.ReadSettings(SetupParameters.SettingsFile);
            if (!settings.TryGetProperty("InstalledClientConfigurations", out JsonElement configurations))
                return result;

            var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
            foreach (JsonElement item in configurations.EnumerateArray())
            {
                var configuration = item.Deserialize<InstalledClientConfiguration>(options);
                if (string.IsNullOrEmpty(radicalApplication) || string.IsNullOrEmpty(configuration.RadicalApplication)
                    || string.Equals(configuration.RadicalApplication, radicalApplication, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(configuration);
                }
            }
            return result;
        }
    }
}
