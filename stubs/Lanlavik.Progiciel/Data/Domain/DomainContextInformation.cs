// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DomainContextInformation: a domain the client
// may open (id, data set and where its database is).
using Lanlavik.Data.MWC;

namespace Lanlavik.Progiciel.Data.Domain
{
    public class DomainContextInformation
    {
        public int DomainId { get; set; }

        public string DataSetLabel { get; set; }

        public DomainLocation DomainLocation { get; set; }
    }
}
