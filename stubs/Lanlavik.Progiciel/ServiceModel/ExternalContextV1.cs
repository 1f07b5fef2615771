// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.ExternalContextV1: a call context given from
// outside a client call (a service working for another domain's user), as plain values.
namespace Lanlavik.Progiciel.ServiceModel
{
    public class ExternalContextV1
    {
        public int DomainId { get; set; }

        public string ClientId { get; set; }

        public string UserId { get; set; }

        /// <summary>The application (product line), by name.</summary>
        public string RadicalApplication { get; set; }

        public string DataSetLabel { get; set; }

        /// <summary>The language, by culture name.</summary>
        public string Language { get; set; }
    }
}
