using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>
    /// The detail of a harvest, on the current item of the list its DataContext holds (the harvest screen, and the creation
    /// dialog of the harvest lookup).
    /// </summary>
    public partial class InputHarvestDetailControl : UIControl
    {
        public InputHarvestDetailControl()
        {
            InitializeComponent();
        }
    }
}
