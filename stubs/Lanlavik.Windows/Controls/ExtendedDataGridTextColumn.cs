// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridTextColumn (assembly IW.Windows): a text column of an ExtendedDataGrid.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridTextColumn : DataGridTextColumn
    {
        /// <summary>The format the column shows its values in (a .NET format such as "#,##0.00"; none: as they come).</summary>
        public string FormatText { get; set; }

        /// <summary>The key of the column's header in the application's resources (the framework translates it).</summary>
        public string TranslatedHeader { get; set; }

        /// <summary>The longest text the user may type in the column's filter.</summary>
        public int FilterMaxLength { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            if (!string.IsNullOrEmpty(FormatText) && Binding is Binding binding && element is TextBlock textBlock)
            {
                textBlock.SetBinding(TextBlock.TextProperty, new Binding
                {
                    Path = binding.Path,
                    Mode = BindingMode.OneWay,
                    Converter = binding.Converter,
                    ConverterParameter = binding.ConverterParameter,
                    StringFormat = "{0:" + FormatText + "}"
                });
            }
            return element;
        }
    }
}
