// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Licence.ClientKind: the kind of client a licence is for, and where it runs.
namespace Lanlavik.Progiciel.Data.Licence
{
    public enum ClientKind
    {
        /// <summary>A standard licence.</summary>
        None = 0,
        Provider = 1,
        Organization = 2,
        Lanlavik = 3,
        Local = 4,
        Central = 5,
        Direct = 6,
        Network = 7,
        Subscriber = 8,
        ClientLeader = 9,
        ClientMultiStructure = 10,
        ClientSpecialized = 11,
        ClientSuperAdmin = 12,
        Community = 13,
        Agricultural = 14,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        DemoIndividuel = 15,
        Individuel = 16
    }
}
