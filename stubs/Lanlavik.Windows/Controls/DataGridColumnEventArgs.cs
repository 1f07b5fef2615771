// Stand-in for the WPF Toolkit's class Microsoft.Windows.Controls.DataGridColumnEventArgs (assembly IW.WPFToolkit, which
// forwards it here, beside the framework's grid that raises it): an event about one column of a grid (the column sorted).
namespace Microsoft.Windows.Controls
{
    public class DataGridColumnEventArgs : System.Windows.Controls.DataGridColumnEventArgs
    {
        public DataGridColumnEventArgs(System.Windows.Controls.DataGridColumn column) : base(column)
        {
        }
    }
}
