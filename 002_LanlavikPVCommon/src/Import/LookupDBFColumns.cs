using Lanlavik.Data;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A column of the DBF file an import reads (its name).</summary>
    public class LookupDBFColumns
    {
        [Key]
        public string ColumnName { get; set; }
    }
}
