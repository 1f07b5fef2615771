// Stand-in for the maker's framework class Lanlavik.Windows.Controls.QueryColumnDescription (assembly IW.Windows): a column
// a search box searches, by the column's name.
namespace Lanlavik.Windows.Controls
{
    public class QueryColumnDescription
    {
        public string ColumnName { get; set; }
    }
}
