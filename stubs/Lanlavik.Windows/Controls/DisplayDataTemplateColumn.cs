// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataTemplateColumn (assembly IW.Windows): a templated column of a DisplayDataItemsControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataTemplateColumn : DataGridTemplateColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;
    }
}
