using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.StatusBar
{
    /// <summary>
    /// The status bar of the map form, under the map.
    /// </summary>
    public partial class StatusBarControl : UIControl
    {
        public StatusBarControl()
        {
            InitializeComponent();
        }
    }
}
