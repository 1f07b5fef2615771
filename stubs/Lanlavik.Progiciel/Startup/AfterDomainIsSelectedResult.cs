// Stand-in for the maker's framework enum Lanlavik.Progiciel.Startup.AfterDomainIsSelectedResult: what follows the choice of the domain.
namespace Lanlavik.Progiciel.Startup
{
    public enum AfterDomainIsSelectedResult
    {
        Continue = 0,
        RestartRequested = 1
    }
}
