using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// The detail of a planted grape shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputPlantedGrapeDetailControl : UIControl
    {
        public InputPlantedGrapeDetailControl()
        {
            InitializeComponent();
        }
    }
}
