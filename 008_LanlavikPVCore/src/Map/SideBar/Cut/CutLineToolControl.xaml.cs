namespace Lanlavik.PV.Core.Map.SideBar.Cut
{
    /// <summary>
    /// Interaction logic for CutLineToolControl.xaml
    /// </summary>
    public partial class CutLineToolControl : Lanlavik.Windows.UIControl
    {
        /// <summary>
        /// This panel only shows a heading and one information line; it holds no logic.
        /// </summary>
        public CutLineToolControl()
        {
            InitializeComponent();
        }
    }
}
