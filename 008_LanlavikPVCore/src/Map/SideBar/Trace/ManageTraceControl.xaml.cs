namespace Lanlavik.PV.Core.Map.SideBar.Trace
{
    /// <summary>
    /// The panel of the map's side bar for the management of traces.
    /// </summary>
    public partial class ManageTraceControl : Lanlavik.Windows.UIControl
    {
        public ManageTraceControl()
        {
            InitializeComponent();
        }
    }
}
