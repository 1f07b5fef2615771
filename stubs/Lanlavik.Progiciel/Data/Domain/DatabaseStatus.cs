// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Domain.DatabaseStatus: how a domain's database
// version stands against the application.
namespace Lanlavik.Progiciel.Data.Domain
{
    public enum DatabaseStatus
    {
        Compliant = 0,
        /// <summary>The database is older than the application supports.</summary>
        NotCompliantVersion = 1,
        /// <summary>The database is newer than the application supports.</summary>
        RegenerationOverVersion = 2
    }
}
