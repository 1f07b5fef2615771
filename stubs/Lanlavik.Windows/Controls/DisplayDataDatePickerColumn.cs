// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataDatePickerColumn (assembly IW.Windows): a date column of a DisplayDataItemsControl,
// edited in a date picker.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataDatePickerColumn : DataGridBoundColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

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
