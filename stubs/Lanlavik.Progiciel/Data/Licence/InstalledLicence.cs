// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.InstalledLicence: the licence installed for the caller.
namespace Lanlavik.Progiciel.Data.Licence
{
    public class InstalledLicence : InstalledLicenceBase
    {
        public string ClientId { get; set; }

        /// <summary>The application the licence is for.</summary>
        public string ApplicationName { get; set; }

        /// <summary>The domain the licence is installed on.</summary>
        public Lanlavik.Progiciel.Data.Domain.Domain Domain { get; set; }

        public ActivityCollection Activities { get; set; } = new ActivityCollection();

        public ClientKind ClientKind { get; set; }

        /// <summary>The licence of the provider the client depends on; null when there is none.</summary>
        public InstalledLicence ProviderLicence { get; set; }

        public string ProviderClientId { get; set; }

        public ModuleCollection Modules { get; set; } = new ModuleCollection();

        /// <summary>True for a demonstration licence.</summary>
        public bool IsDemo { get; set; }

        /// <summary>Moment the licence expires; null for a licence that never expires.</summary>
        public System.DateTime? ExpirationDate { get; set; }
    }
}
