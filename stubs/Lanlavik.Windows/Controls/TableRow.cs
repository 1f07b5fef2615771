// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TableRow (assembly IW.Windows): a row of a
// TablePanel, laying its cells out side by side (once in a table, in its columns).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TableRow : StackPanel
    {
        private readonly List<UIElement> _cells = new List<UIElement>();

        public TableRow()
        {
            this.Orientation = Orientation.Horizontal;
        }

        /// <summary>The cells of the row, in order.</summary>
        public IReadOnlyList<UIElement> Cells => _cells.Count != 0 ? _cells : Children.Cast<UIElement>().ToList();

        /// <summary>Adds a cell after the others.</summary>
        public void Add(UIElement cell)
        {
            Children.Add(cell);
        }

        /// <summary>Hands its cells over to the table laying them out.</summary>
        internal void TakeCells()
        {
            if (Children.Count == 0)
                return;
            _cells.AddRange(Children.Cast<UIElement>());
            Children.Clear();
        }
    }
}
