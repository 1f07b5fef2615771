using System.Windows.Controls;

namespace Lanlavik.PV.Core.List.ZNT
{
    /// <summary>
    /// A control the page InputZNTKindForm.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class InputZNTKindDetailControl : UserControl
    {
        public InputZNTKindDetailControl()
        {
            InitializeComponent();
        }
    }
}
