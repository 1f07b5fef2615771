// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Table (assembly IW.Windows): a table of TableRows
// laid one under the other.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class Table : StackPanel
    {
        public Table()
        {
            Orientation = Orientation.Vertical;
        }
    }
}
