// Stand-in for the maker's framework enum Lanlavik.Progiciel.Startup.ForcingMode: what the start forces the user through.
namespace Lanlavik.Progiciel.Startup
{
    public enum ForcingMode
    {
        None = 0,
        DomainChoice = 1
    }
}
