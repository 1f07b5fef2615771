using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>
    /// The detail of a ZNT exclusion zone shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputExclusionZntZoneDetailControl : UIControl
    {
        public InputExclusionZntZoneDetailControl()
        {
            InitializeComponent();
        }
    }
}
