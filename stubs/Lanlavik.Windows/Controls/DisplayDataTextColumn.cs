// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataTextColumn (assembly IW.Windows): a text column of a DisplayDataItemsControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataTextColumn : DataGridTextColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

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

        protected override System.Windows.FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            cell.Focusable = IsFocusable;
            return base.GenerateElement(cell, dataItem);
        }
    }
}
