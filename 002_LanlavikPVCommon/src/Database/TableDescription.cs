using System.Collections.Generic;
using System.Linq;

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

        /// <summary>The columns of the primary key, in table order.</summary>
        public List<ColumnDescription> PrimaryColumns()
        {
            return Columns.Where(column => column.IsPrimaryKey).ToList();
        }

        /// <summary>The columns outside the primary key, in table order.</summary>
        public List<ColumnDescription> OtherColumns()
        {
            return Columns.Where(column => !column.IsPrimaryKey).ToList();
        }
    }
}
