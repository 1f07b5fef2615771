namespace Lanlavik.PV.Common.Database
{
    /// <summary>
    /// A column of a database table, as the database describes it.
    /// </summary>
    public class ColumnDescription
    {
        public string ColumnName { get; set; }

        public string ColumnType { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsClusterIndex { get; set; }
    }
}
