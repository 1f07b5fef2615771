using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>
    /// The detail of an area excluded by a ZNT shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputExcludedZntAreaDetailControl : UIControl
    {
        public InputExcludedZntAreaDetailControl()
        {
            InitializeComponent();
        }
    }
}
