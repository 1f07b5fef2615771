// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.ClientContext: what the client passes to
// the services with each call (its client id, domain and signed-in user).
using Lanlavik.ServiceModel;

namespace Lanlavik.Progiciel.ServiceModel
{
    public class ClientContext : ClientContextBase, System.IDisposable
    {
        /// <summary>The context of the running client.</summary>
        public static ClientContext Current { get; set; } = new ClientContext();

        public string ClientId { get; set; }

        /// <summary>The id of the signed-in user, as text (set at sign-in; the client reads it back with new Guid(...)).</summary>
        public string UserId { get; set; }

        /// <summary>The password given at sign-in, for the calls that pass it on.</summary>
        public string Password { get; set; }

        /// <summary>The domain the client works in (set at sign-in).</summary>
        public int DomainId { get; set; }

        /// <summary>The data set of that domain (set at sign-in).</summary>
        public string DataSetLabel { get; set; }

        /// <summary>The user signed in, null before sign-in.</summary>
        public Lanlavik.Progiciel.Data.Domain.User AuthenticatedUser { get; set; }

        /// <summary>The licence installed for the client, null before it is checked.</summary>
        public Lanlavik.Progiciel.Data.Licence.InstalledLicence InstalledLicence { get; set; }

        /// <summary>The language of the calls.</summary>
        public System.Globalization.CultureInfo Language { get; set; }

        /// <summary>The application (product line) the calls are made for, by name.</summary>
        public string RadicalApplication { get; set; }

        /// <summary>A context made for a call holds nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
