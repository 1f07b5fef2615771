using System.Collections.Generic;

namespace Lanlavik.PV.Common.Database
{
    /// <summary>
    /// Tables of the database, with their descriptions.
    /// </summary>
    public class TableDescriptionCollection : List<TableDescription>
    {
    }
}
