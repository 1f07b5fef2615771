using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Motivation
{
    /// <summary>
    /// The detail of a motivation, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputMotivationDetailControl : UIControl
    {
        public InputMotivationDetailControl()
        {
            InitializeComponent();
        }
    }
}
