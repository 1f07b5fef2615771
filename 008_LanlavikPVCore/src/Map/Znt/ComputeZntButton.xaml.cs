using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>
    /// The button of the map's tools menu for the computation of the untreated zones (ZNT).
    /// </summary>
    public partial class ComputeZntButton : UIControl
    {
        public ComputeZntButton()
        {
            InitializeComponent();
        }
    }
}
