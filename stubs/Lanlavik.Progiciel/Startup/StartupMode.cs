// Stand-in for the maker's framework enum Lanlavik.Progiciel.Startup.StartupMode: how the application starts.
namespace Lanlavik.Progiciel.Startup
{
    public enum StartupMode
    {
        Application = 0
    }
}
