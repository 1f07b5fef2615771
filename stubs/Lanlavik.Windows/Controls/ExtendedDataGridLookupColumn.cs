// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridLookupColumn (assembly IW.Windows): a column of an ExtendedDataGrid
// showing the value chosen in a lookup and letting it be chosen among the items of a combo box (the items of Content, when
// set).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridLookupColumn : DataGridBoundColumn, IExtendedDataGridColumn
    {
        public string Name { get; set; } = string.Empty;

        public string LongHeader { get; set; }

        public bool CanUserGroup { get; set; } = true;

        public Binding CellOverrideRightTypeBinding { get; set; }

        /// <summary>The kind of lookup the column's cells open.</summary>
        public LookupKind Kind { get; set; }

        /// <summary>Which value of the lookup the column's data link is bound to (the item chosen by default).</summary>
        public LookupColumnPropertyBinding PropertyBinding { get; private set; }

        /// <summary>Binds the column's cells to the data link's path, on the item chosen in the lookup or on its id.</summary>
        public void SetDataLink(DataLink dataLink, LookupColumnPropertyBinding propertyBinding)
        {
            PropertyBinding = propertyBinding;
            Binding = dataLink;
        }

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
            {
                if (PropertyBinding == LookupColumnPropertyBinding.SelectedId)
                {
                    comboBox.SelectedValuePath = "Id";
                    comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, this.Binding);
                }
                else
                    comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, this.Binding);
            }
            return comboBox;
        }
    }
}
