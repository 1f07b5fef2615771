// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.InstalledClientConfiguration: a client
// configuration installed on the machine: its name, type and the address of its services ("host:port" for Local).
namespace Lanlavik.ServiceModel.Configuration
{
    public class InstalledClientConfiguration
    {
        public string ConfigurationName { get; set; }

        public ConfigurationType ConfigurationType { get; set; }

        public string DefaultMachineAddress { get; set; }

        public string RadicalApplication { get; set; }
    }
}
