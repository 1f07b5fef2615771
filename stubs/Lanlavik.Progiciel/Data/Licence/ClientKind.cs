// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Licence.ClientKind: where the licensed client runs.
namespace Lanlavik.Progiciel.Data.Licence
{
    public enum ClientKind
    {
        Local,
        Central
    }
}
