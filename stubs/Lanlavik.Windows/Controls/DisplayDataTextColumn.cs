// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataTextColumn (assembly IW.Windows): a text column of a DisplayDataItemsControl
// (a required one shows its header in bold).
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataTextColumn : DataGridTextColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Whether a value is required in the column's cells (its header shows it).</summary>
        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                _isRequired = value;
                HeaderStyle = value ? MakeRequiredHeaderStyle() : null;
            }
        }

        private bool _isRequired;

        private static System.Windows.Style MakeRequiredHeaderStyle()
        {
            var style = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            style.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.FontWeightProperty, System.Windows.FontWeights.Bold));
            return style;
        }

        /// <summary>The binding of the column to its rows' views (the column's Binding).</summary>
        public System.Windows.Data.BindingBase Source
        {
            get { return Binding; }
            set { Binding = value; }
        }

        /// <summary>Whether the column's cell takes the focus when the screen is shown.</summary>
        public bool IsFocusedAtLoading { get; set; }

        /// <summary>Whether the column's cells may take the focus.</summary>
        public bool IsFocusable { get; set; } = true;

        /// <summary>The format the column shows its values in (a .NET format such as "#,##0.00"; none: as they come).</summary>
        public string FormatText { get; set; }

        protected override System.Windows.FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            cell.Focusable = IsFocusable;
            System.Windows.FrameworkElement element = base.GenerateElement(cell, dataItem);
            ExtendedDataGridTextColumn.ApplyFormatText(element, Binding, FormatText);
            return element;
        }
    }
}
