using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Action.Tracker
{
    /// <summary>
    /// The information shown after the navigator of the action tracker (<see cref="InputActionTrackerForm"/>), in place of
    /// the balance information of the action screen.
    /// </summary>
    public partial class ActionTrackerInfoControl : UIControl
    {
        public ActionTrackerInfoControl()
        {
            InitializeComponent();
        }
    }
}
