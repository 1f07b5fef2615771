// Stand-in for the maker's framework interface Lanlavik.Progiciel.Startup.IApplicationInfoProvider: tells which application starts.
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Startup
{
    public interface IApplicationInfoProvider
    {
        ApplicationDescription ApplicationInfo { get; }
    }
}
