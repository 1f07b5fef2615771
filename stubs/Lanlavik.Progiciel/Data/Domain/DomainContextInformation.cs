// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DomainContextInformation: a domain the client
// may open (id, data set and where its database is).
using Lanlavik.Data.MWC;

namespace Lanlavik.Progiciel.Data.Domain
{
    public class DomainContextInformation
    {
        public int DomainId { get; set; }

        public string DataSetLabel { get; set; }

        /// <summary>The client the domain is given to (null: any client).</summary>
        public string ClientId { get; set; }

        public DomainLocation DomainLocation { get; set; }
    }
}
