// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataCommentColumn (assembly IW.Windows): a comment column of
// a DisplayDataItemsControl: the text wraps, and is edited on several lines.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataCommentColumn : DataGridBoundColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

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
