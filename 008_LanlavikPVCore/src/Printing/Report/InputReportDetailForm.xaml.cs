using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Printing.Report
{
    /// <summary>
    /// The detail of a report, as its lookup's add command shows it (bound to the items of the report module).
    /// </summary>
    public partial class InputReportDetailForm : UIControl
    {
        public InputReportDetailForm()
        {
            InitializeComponent();
        }
    }
}
