// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataTemplateColumn (assembly IW.Windows): a templated column of a DisplayDataItemsControl.
// The elements of its cells come from GetDisplayFrameworkElement and GetEditingFrameworkElement, which a column
// deriving from it may give otherwise (by default, the cell template's and the editing template's).
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataTemplateColumn : DataGridTemplateColumn, IDisplayDataColumn
    {
        /// <summary>The name the column is known by (its saved layout's key); empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>The element a cell shows out of edition.</summary>
        public virtual FrameworkElement GetDisplayFrameworkElement(DataGridCell cell, object dataItem)
        {
            return base.GenerateElement(cell, dataItem);
        }

        /// <summary>The element a cell shows in edition.</summary>
        public virtual FrameworkElement GetEditingFrameworkElement(DataGridCell cell, object dataItem)
        {
            return base.GenerateEditingElement(cell, dataItem);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return GetDisplayFrameworkElement(cell, dataItem);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GetEditingFrameworkElement(cell, dataItem);
        }
    }
}
