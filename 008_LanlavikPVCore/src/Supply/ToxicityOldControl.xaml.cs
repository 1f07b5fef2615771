using System.Windows.Controls;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// A control the page InputFertilizerDetailControl.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class ToxicityOldControl : UserControl
    {
        public ToxicityOldControl()
        {
            InitializeComponent();
        }
    }
}
