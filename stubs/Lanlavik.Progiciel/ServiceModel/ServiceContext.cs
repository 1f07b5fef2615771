// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.ServiceContext: who calls a service (user, domain, language), per call flow.
using System.Globalization;
using System.Threading;
using Lanlavik.Progiciel.Data.Licence;

namespace Lanlavik.Progiciel.ServiceModel
{
    public class ServiceContext
    {
        private static readonly AsyncLocal<ServiceContext> _current = new AsyncLocal<ServiceContext>();

        /// <summary>The context of the current call flow; the host sets it for each call.</summary>
        public static ServiceContext Current
        {
            get => _current.Value;
            set => _current.Value = value;
        }

        public string UserId { get; set; }

        public string ClientId { get; set; }

        public int DomainId { get; set; }

        public CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;

        public string Country { get; set; }

        public string DataBaseName { get; set; }

        public InstalledLicence InstalledLicence { get; set; } = new InstalledLicence();

        /// <summary>The application (product line) the call is made for.</summary>
        public RadicalApplication RadicalApplication { get; set; }
    }
}
