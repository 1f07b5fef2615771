// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataLookupColumn (assembly IW.Windows): a column of a DisplayDataItemsControl
// showing the value chosen in a lookup and letting it be chosen among the items of a combo box.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataLookupColumn : DataGridBoundColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock();
            if (this.Binding != null)
                textBlock.SetBinding(TextBlock.TextProperty, this.Binding);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var comboBox = new ComboBox();
            if (this.Binding != null)
                comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, this.Binding);
            return comboBox;
        }
    }
}
