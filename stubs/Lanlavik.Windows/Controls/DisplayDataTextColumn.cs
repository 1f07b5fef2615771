// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataTextColumn (assembly IW.Windows): a text column of a DisplayDataItemsControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataTextColumn : DataGridTextColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;
    }
}
