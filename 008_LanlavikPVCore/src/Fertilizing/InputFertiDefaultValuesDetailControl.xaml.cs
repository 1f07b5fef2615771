using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// A control the page InputFertiDefaultValuesForm.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class InputFertiDefaultValuesDetailControl : UserControl
    {
        public InputFertiDefaultValuesDetailControl()
        {
            InitializeComponent();
        }
    }
}
