// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TablePanel (assembly IW.Windows): a panel laying its rows out in table columns.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TablePanel : Grid
    {
    }
}
