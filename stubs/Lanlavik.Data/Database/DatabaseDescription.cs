// Stand-in for the maker's framework class Lanlavik.Data.DatabaseDescription: a database of a server and its extended properties.
using System.Collections.Generic;

namespace Lanlavik.Data
{
    public class DatabaseDescription
    {
        public string DataSource { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>The properties the application writes on the database (name, value).</summary>
        public Dictionary<string, string> ApplicationDatabaseExtendedProperties { get; set; }
    }
}
