using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    /// <summary>
    /// A control the page InputFodderForm.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class InputFodderDetailControl : UserControl
    {
        public InputFodderDetailControl()
        {
            InitializeComponent();
        }
    }
}
