// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DomainDescription: a domain as the user directory describes it.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class DomainDescription : Domain
    {
        public string ProviderClientId { get; set; }
    }
}
