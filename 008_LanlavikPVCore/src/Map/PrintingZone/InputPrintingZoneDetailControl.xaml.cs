using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// The detail of a printing zone shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputPrintingZoneDetailControl : UIControl
    {
        public InputPrintingZoneDetailControl()
        {
            InitializeComponent();
        }
    }
}
