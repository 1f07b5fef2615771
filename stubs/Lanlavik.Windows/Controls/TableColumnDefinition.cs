// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TableColumnDefinition (assembly IW.Windows): a column of
// a TablePanel: its width in pixels (NaN: as wide as its cells) and how its cells are aligned.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TableColumnDefinition : ColumnDefinition
    {
        /// <summary>The width of the column in pixels; NaN when it takes the width of its cells.</summary>
        public new double Width
        {
            get { return base.Width.IsAbsolute ? base.Width.Value : double.NaN; }
            set { base.Width = double.IsNaN(value) ? GridLength.Auto : new GridLength(value); }
        }

        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;

        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
    }
}
