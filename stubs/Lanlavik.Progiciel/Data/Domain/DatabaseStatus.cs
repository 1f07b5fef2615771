// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Domain.DatabaseStatus: how a domain's database
// version stands against the application.
namespace Lanlavik.Progiciel.Data.Domain
{
    public enum DatabaseStatus
    {
        Compliant = 0,
        /// <summary>The database is at the application's version.</summary>
        New = Compliant,
        Success = Compliant,
        /// <summary>The database is older than the application supports.</summary>
        NotCompliantVersion = 1,
        /// <summary>The database is newer than the application supports.</summary>
        RegenerationOverVersion = 2,
        OverVersion = RegenerationOverVersion,
        /// <summary>The database is older than the application's version, within the versions it reads: it is to be upgraded.</summary>
        Old = 3,
        /// <summary>The database is older than the versions the application reads, its rules upgraded.</summary>
        OldRuleUpdated = 4,
        /// <summary>The database is older than the versions the application reads (or carries no version).</summary>
        OldRuleNotUpdated = 5
    }
}
