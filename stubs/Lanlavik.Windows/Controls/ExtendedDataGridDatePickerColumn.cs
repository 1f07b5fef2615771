// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridDatePickerColumn (assembly IW.Windows): a date column of an ExtendedDataGrid,
// edited in a date picker.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridDatePickerColumn : DataGridBoundColumn, IExtendedDataGridColumn
    {
        public string Name { get; set; } = string.Empty;

        public string LongHeader { get; set; }

        public bool CanUserGroup { get; set; } = true;

        public Binding CellOverrideRightTypeBinding { get; set; }

        /// <summary>Binds the column's dates to the data link's path.</summary>
        public void SetDataLink(DataLink dataLink) => Binding = dataLink;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock();
            if (this.Binding is Binding binding)
                textBlock.SetBinding(TextBlock.TextProperty, new Binding { Path = binding.Path, StringFormat = "d" });
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var datePicker = new DatePicker();
            if (this.Binding != null)
                datePicker.SetBinding(DatePicker.SelectedDateProperty, this.Binding);
            return datePicker;
        }
    }
}
