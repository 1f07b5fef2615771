using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// The detail of an exclusion zone of the spreading plan shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputExclusionSPZoneDetailControl : UIControl
    {
        public InputExclusionSPZoneDetailControl()
        {
            InitializeComponent();
        }
    }
}
