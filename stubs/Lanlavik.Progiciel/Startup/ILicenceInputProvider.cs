// Stand-in for the maker's framework interface Lanlavik.Progiciel.Startup.ILicenceInputProvider: asks the user what the
// licence check needs (acceptance of the terms of use).
namespace Lanlavik.Progiciel.Startup
{
    public interface ILicenceInputProvider
    {
        bool AcceptTermsOfUse(string licenceName);
    }
}
