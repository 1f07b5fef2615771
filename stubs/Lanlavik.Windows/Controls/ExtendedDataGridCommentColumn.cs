// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridCommentColumn (assembly IW.Windows): a comment column of
// an ExtendedDataGrid: the text wraps, and is edited on several lines.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridCommentColumn : DataGridBoundColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
            if (this.Binding != null)
                textBlock.SetBinding(TextBlock.TextProperty, this.Binding);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new TextBox { TextWrapping = TextWrapping.Wrap, AcceptsReturn = true };
            if (this.Binding != null)
                textBox.SetBinding(TextBox.TextProperty, this.Binding);
            return textBox;
        }
    }
}
