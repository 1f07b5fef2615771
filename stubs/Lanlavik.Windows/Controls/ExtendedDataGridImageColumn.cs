// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridImageColumn (assembly IW.Windows): a column of an ExtendedDataGrid
// showing an image.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridImageColumn : DataGridBoundColumn, IExtendedDataGridColumn
    {
        /// <summary>The name the column is known by; empty until given one.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>The full title of the column, shown as its header's tool tip.</summary>
        public string LongHeader { get; set; }

        /// <summary>Whether the user may group the rows on the column.</summary>
        public bool CanUserGroup { get; set; } = true;

        /// <summary>The binding (on the row's item) of the right the column's cells are shown with, overriding the column's.</summary>
        public System.Windows.Data.Binding CellOverrideRightTypeBinding { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var image = new Image();
            if (this.Binding != null)
                image.SetBinding(Image.SourceProperty, this.Binding);
            return image;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return this.GenerateElement(cell, dataItem);
        }
    }
}
