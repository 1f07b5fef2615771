// Stand-in for the maker's framework class Lanlavik.Configuration.SetupParameters: the setup settings of the installation, from the application's settings.
namespace Lanlavik.Configuration
{
    public class SetupParameters
    {
        /// <summary>The settings in force; the program start fills them from its settings.</summary>
        public static SetupParameters Default { get; set; } = new SetupParameters();

        public ServiceSetupParameters Service { get; set; } = new ServiceSetupParameters();
    }
}
