// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.StartupManager: what a start of the application
// uses (its input providers, made through their descriptions, the domains and the licence check).
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Licence;

namespace Lanlavik.Progiciel.Startup
{
    public class StartupManager : DescriptableObjectContextOwnerBase
    {
        public StartupManager(StartupMode mode)
        {
            Mode = mode;
        }

        public StartupMode Mode { get; }

        public DomainsProvider DomainsProvider { get; } = new DomainsProvider();

        /// <summary>The licence check of the start.</summary>
        public LicenceProvider LicenceProvider { get; set; } = new LicenceProvider();

        /// <summary>The licence input of the start (terms of use).</summary>
        public ILicenceInputProvider LicenceInputProvider { get; set; } = new CommandLineInputProviders.CommandLineLicenceInputProvider();
    }
}
