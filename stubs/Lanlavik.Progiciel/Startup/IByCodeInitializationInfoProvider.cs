// Stand-in for the maker's framework interface Lanlavik.Progiciel.Startup.IByCodeInitializationInfoProvider: gives what
// initialising a new domain needs when the start runs by code. No member is called by the code.
namespace Lanlavik.Progiciel.Startup
{
    public interface IByCodeInitializationInfoProvider
    {
    }
}
