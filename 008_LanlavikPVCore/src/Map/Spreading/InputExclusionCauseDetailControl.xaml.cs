using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// The detail of an exclusion cause shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputExclusionCauseDetailControl : UIControl
    {
        public InputExclusionCauseDetailControl()
        {
            InitializeComponent();
        }
    }
}
