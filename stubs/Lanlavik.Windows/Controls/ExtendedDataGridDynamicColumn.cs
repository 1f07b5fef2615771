// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridDynamicColumn (assembly IW.Windows): a
// column of an ExtendedDataGrid whose rows each hold a value of their own kind (text, number, date, yes/no), shown as text
// and edited in a text box.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridDynamicColumn : DataGridBoundColumn, IExtendedDataGridColumn
    {
        public string Name { get; set; } = string.Empty;

        public string LongHeader { get; set; }

        public bool CanUserGroup { get; set; } = true;

        public Binding CellOverrideRightTypeBinding { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock();
            if (Binding != null)
                textBlock.SetBinding(TextBlock.TextProperty, Binding);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new TextBox();
            if (Binding != null)
                textBox.SetBinding(TextBox.TextProperty, Binding);
            return textBox;
        }
    }
}
