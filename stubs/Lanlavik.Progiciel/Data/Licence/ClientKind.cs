// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Licence.ClientKind: where the licensed client runs.
namespace Lanlavik.Progiciel.Data.Licence
{
    public enum ClientKind
    {
        Local,
        Central,
        Provider = 2,
        Direct = 3,
        Network = 4,
        Subscriber = 5,
        ClientLeader = 6,
        ClientMultiStructure = 7,
        ClientSpecialized = 8,
        ClientSuperAdmin = 9
    }
}
