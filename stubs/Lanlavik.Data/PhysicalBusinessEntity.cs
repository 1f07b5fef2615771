// Stand-in for the maker's framework class Lanlavik.Data.PhysicalBusinessEntity: an entity stored in a table of a domain
// (its DomainId column).
namespace Lanlavik.Data
{
    public abstract class PhysicalBusinessEntity
    {
        public int DomainId { get; set; }
    }
}
