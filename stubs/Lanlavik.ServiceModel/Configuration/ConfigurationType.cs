// Stand-in for the maker's framework enum Lanlavik.ServiceModel.Configuration.ConfigurationType: how the installation is deployed.
namespace Lanlavik.ServiceModel.Configuration
{
    public enum ConfigurationType
    {
        Undefined = 0,
        /// <summary>Installed at the customer's.</summary>
        Customer = 1,
        /// <summary>Installed for an organism serving its customers.</summary>
        Organism = 2,
        /// <summary>Installed in an enterprise.</summary>
        Enterprise = 3,
        /// <summary>Hosted deployment.</summary>
        Fah = 4,
        FullAzureHosted = 5,
        /// <summary>Client and services on the local network; the services address is "host:port".</summary>
        Local = 6,
        Network = 7,
        /// <summary>Services reached over the internet (https).</summary>
        Net = 8,
        /// <summary>The generic installation (no after-sales code asked).</summary>
        Generic = 9,
        // The ferti and other-cost screens' names: none, stand-alone (local), online (internet), the generic base configuration, and their own.
        Admin = 10,
        BaseConfig = Generic,
        Custom = 11,
        Json = 12,
        None = Undefined,
        OnlineService = Net,
        Stand_alone = Local,
        V5 = 13,
        FAH = 16,
        FonctionnementNormal = 17,
        Isaplus = 18,
        Offline = 14,
        WcfFile = 15,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Online = 19,
        Planification = 20,
        // The settings screens' names: the installation of the Wanaka platform, a server installation (numbers chosen).
        Wanaka = 22,
        Server = 21,
        // The specification screen's name: the commercial-management (Gescom) installation, which links no specification to
        // the collaboration platform (number chosen).
        Gescom = 23
    }
}
