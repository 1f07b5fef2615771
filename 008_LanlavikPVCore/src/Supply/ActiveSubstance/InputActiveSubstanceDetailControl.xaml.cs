using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// The detail of an active substance, on the current item of the list its DataContext holds (the active substance screen,
    /// and the creation dialog of the active substance lookup).
    /// </summary>
    public partial class InputActiveSubstanceDetailControl : UIControl
    {
        public InputActiveSubstanceDetailControl()
        {
            InitializeComponent();
        }
    }
}
