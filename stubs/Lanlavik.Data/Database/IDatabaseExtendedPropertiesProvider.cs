// Stand-in for the maker's framework interface Lanlavik.Data.IDatabaseExtendedPropertiesProvider: what an application writes in
// the extended properties of its databases.
using System.Collections.Generic;

namespace Lanlavik.Data
{
    public interface IDatabaseExtendedPropertiesProvider
    {
        /// <summary>Fills the application's extended properties of each database described.</summary>
        BusinessResult<IEnumerable<DatabaseDescription>> DefineApplicationDatabaseExtendedProperties(IEnumerable<DatabaseDescription> databaseDescriptions);
    }
}
