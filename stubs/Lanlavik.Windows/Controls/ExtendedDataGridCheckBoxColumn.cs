// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridCheckBoxColumn (assembly IW.Windows): a check box column of an ExtendedDataGrid.
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridCheckBoxColumn : DataGridCheckBoxColumn, IExtendedDataGridColumn
    {
        public string Name { get; set; } = string.Empty;

        public string LongHeader { get; set; }

        public bool CanUserGroup { get; set; } = true;

        public Binding CellOverrideRightTypeBinding { get; set; }

        /// <summary>Binds the column's check boxes to the data link's path.</summary>
        public void SetDataLink(DataLink dataLink) => Binding = dataLink;
    }
}
