// Stand-in for the maker's framework class Lanlavik.Data.MWC.DomainLocation: where the database of a domain is.
namespace Lanlavik.Data.MWC
{
    public class DomainLocation
    {
        public int DomainId { get; set; }

        public string DataSource { get; set; }

        public string DataBaseName { get; set; }

        public string DataSetLabel { get; set; }
    }
}
