using System.Windows.Controls;

namespace Lanlavik.PV.Core.List.City.InputCityPV
{
    /// <summary>
    /// A control the page InputCityPVForm.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class InputCityPVDetailControl : UserControl
    {
        public InputCityPVDetailControl()
        {
            InitializeComponent();
        }
    }
}
