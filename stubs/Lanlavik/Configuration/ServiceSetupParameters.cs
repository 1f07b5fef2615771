// Stand-in for the maker's framework class Lanlavik.Configuration.ServiceSetupParameters: the setup settings of the services.
namespace Lanlavik.Configuration
{
    public class ServiceSetupParameters
    {
        /// <summary>Name of the deployment configuration type the services consume (a ConfigurationType name).</summary>
        public string DefaultConsumeConfigurationType { get; set; } = "Local";

        /// <summary>The SQL Server instances of earlier installations, separated by semicolons (none when empty).</summary>
        public string OldSqlServerInstances { get; set; }
    }
}
