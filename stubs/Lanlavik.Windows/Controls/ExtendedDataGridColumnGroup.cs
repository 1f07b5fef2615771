// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridColumnGroup (assembly IW.Windows): a
// header an extended data grid shows over some of its columns, named by their x:Name, comma-separated.
namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridColumnGroup
    {
        /// <summary>The header shown over the columns.</summary>
        public object Header { get; set; }

        /// <summary>The names of the grouped columns, separated by commas.</summary>
        public string ColumnNames { get; set; }
    }
}
