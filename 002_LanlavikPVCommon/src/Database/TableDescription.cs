using System.Collections.Generic;

namespace Lanlavik.PV.Common.Database
{
    /// <summary>
    /// A database table: its columns and whether change tracking is on.
    /// </summary>
    public class TableDescription
    {
        public string Name { get; set; }

        public List<ColumnDescription> Columns { get; set; }

        public bool IsChangeTrackingActivated { get; set; }
    }
}
