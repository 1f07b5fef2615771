// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridLookupColumn (assembly IW.Windows): a column of an ExtendedDataGrid
// showing the value chosen in a lookup and letting it be chosen among the items of a combo box.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridLookupColumn : DataGridBoundColumn
    {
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
