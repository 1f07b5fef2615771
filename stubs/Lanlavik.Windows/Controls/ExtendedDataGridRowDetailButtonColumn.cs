// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridRowDetailButtonColumn (assembly
// IW.Windows): a column of an ExtendedDataGrid whose cells hold a button showing or hiding the details of their row.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridRowDetailButtonColumn : DataGridColumn
    {
        public ExtendedDataGridRowDetailButtonColumn()
        {
            IsReadOnly = true;
            CanUserSort = false;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var button = new ToggleButton { Content = "+", Focusable = false };
            button.Click += (s, e) =>
            {
                DataGridRow row = DataGridRow.GetRowContainingElement(cell);
                if (row != null)
                {
                    row.DetailsVisibility = button.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                    button.Content = button.IsChecked == true ? "-" : "+";
                }
            };
            return button;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
