// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DomainFilter: identifies a domain.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class DomainFilter
    {
        public int DomainId { get; set; }

        public string DataSetLabel { get; set; }
    }
}
