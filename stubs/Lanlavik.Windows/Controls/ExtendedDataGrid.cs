// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGrid (assembly IW.Windows): the
// framework's data grid; Sorted is raised once a column has been sorted.
using System;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGrid : DataGrid
    {
        /// <summary>Raised after the rows have been sorted on a column.</summary>
        public event EventHandler<DataGridColumnEventArgs> Sorted;

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            if (!eventArgs.Handled)
                this.Sorted?.Invoke(this, new DataGridColumnEventArgs(eventArgs.Column));
        }
    }
}
