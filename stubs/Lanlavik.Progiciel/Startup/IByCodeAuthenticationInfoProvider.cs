// Stand-in for the maker's framework interface Lanlavik.Progiciel.Startup.IByCodeAuthenticationInfoProvider: gives the
// sign-in information when the start signs in by code.
namespace Lanlavik.Progiciel.Startup
{
    public interface IByCodeAuthenticationInfoProvider
    {
        ByCodeAuthenticationInfo GetAuthenticationInfo();
    }
}
