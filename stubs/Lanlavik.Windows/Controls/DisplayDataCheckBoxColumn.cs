// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn (assembly IW.Windows): a check box column of a DisplayDataItemsControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataCheckBoxColumn : DataGridCheckBoxColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>The binding of the column to its rows' views (the column's Binding).</summary>
        public System.Windows.Data.BindingBase Source
        {
            get { return Binding; }
            set { Binding = value; }
        }

        /// <summary>Whether the column's cells may take the focus.</summary>
        public bool IsFocusable { get; set; } = true;

        /// <summary>Whether each row's cell is read-only as ReadOnlyCondition says of the row's view.</summary>
        public bool IsDynamicReadOnly { get; set; }

        /// <summary>The test of a row's view under which its cell is read-only (with IsDynamicReadOnly).</summary>
        public System.Predicate<object> ReadOnlyCondition { get; set; }

        protected override System.Windows.FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            cell.Focusable = IsFocusable;
            return base.GenerateElement(cell, dataItem);
        }

        protected override System.Windows.FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (IsDynamicReadOnly && ReadOnlyCondition != null && ReadOnlyCondition(dataItem))
                return GenerateElement(cell, dataItem);
            return base.GenerateEditingElement(cell, dataItem);
        }
    }
}
