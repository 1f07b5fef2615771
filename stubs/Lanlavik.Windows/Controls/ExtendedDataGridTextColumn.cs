// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridTextColumn (assembly IW.Windows): a text column of an ExtendedDataGrid.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridTextColumn : DataGridTextColumn, IExtendedDataGridColumn
    {
        public string Name { get; set; } = string.Empty;

        public string LongHeader { get; set; }

        public bool CanUserGroup { get; set; } = true;

        public Binding CellOverrideRightTypeBinding { get; set; }

        /// <summary>What the column's cells hold: plain text, or a number in the column's FormatText.</summary>
        public TextType TextType { get; set; }

        /// <summary>Whether a number may hold no more integer digits than FormatText gives.</summary>
        public bool FixedInteger { get; set; }

        /// <summary>Whether a number may hold no more decimal digits than FormatText gives.</summary>
        public bool FixedDecimal { get; set; }

        /// <summary>The longest text a cell takes (0: no limit).</summary>
        public int MaxLength { get; set; }

        /// <summary>Binds the column's cells to the data link's path.</summary>
        public void SetDataLink(DataLink dataLink) => Binding = dataLink;

        /// <summary>The format the column shows its values in (a .NET format such as "#,##0.00"; none: as they come).</summary>
        public string FormatText { get; set; }

        /// <summary>The key of the column's header in the application's resources (the framework translates it).</summary>
        public string TranslatedHeader { get; set; }

        /// <summary>The longest text the user may type in the column's filter.</summary>
        public int FilterMaxLength { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            ApplyFormatText(element, Binding, FormatText);
            return element;
        }

        /// <summary>Shows a text column's cell in the column's format: its text bound one way to the column's path, through
        /// that format (a cell of a column without format is left as it is).</summary>
        internal static void ApplyFormatText(FrameworkElement element, BindingBase columnBinding, string formatText)
        {
            if (!string.IsNullOrEmpty(formatText) && columnBinding is Binding binding && element is TextBlock textBlock)
            {
                textBlock.SetBinding(TextBlock.TextProperty, new Binding
                {
                    Path = binding.Path,
                    Mode = BindingMode.OneWay,
                    Converter = binding.Converter,
                    ConverterParameter = binding.ConverterParameter,
                    StringFormat = "{0:" + formatText + "}"
                });
            }
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            if (element is TextBox textBox)
                textBox.MaxLength = MaxLength;
            return element;
        }
    }
}
