// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridLookupColumn (assembly IW.Windows): a column of an ExtendedDataGrid
// showing the value chosen in a lookup and letting it be chosen among the items of a combo box (the items of Content, when
// set).
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridLookupColumn : DataGridBoundColumn
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ExtendedDataGridLookupColumn), new PropertyMetadata(null));

        /// <summary>What the lookup of the column offers (a collection of items).</summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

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
            if (Content is System.Collections.IEnumerable items)
                comboBox.ItemsSource = items;
            if (this.Binding != null)
                comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, this.Binding);
            return comboBox;
        }
    }
}
