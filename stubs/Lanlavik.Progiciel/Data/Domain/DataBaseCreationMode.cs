// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Domain.DataBaseCreationMode: how the database of a new domain is made.
namespace Lanlavik.Progiciel.Data.Domain
{
    public enum DataBaseCreationMode
    {
        /// <summary>Copied from the application's standard database files (GetApplicationDataBaseReferenceFiles).</summary>
        StandardDataBase
    }
}
