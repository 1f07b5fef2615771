// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TableRow (assembly IW.Windows): a row of a
// TablePanel, laying its cells out side by side.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TableRow : StackPanel
    {
        public TableRow()
        {
            this.Orientation = Orientation.Horizontal;
        }
    }
}
