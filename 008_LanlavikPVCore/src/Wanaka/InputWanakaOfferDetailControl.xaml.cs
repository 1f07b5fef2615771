using System.Windows.Controls;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// A control the page InputWanakaOfferForm.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class InputWanakaOfferDetailControl : UserControl
    {
        public InputWanakaOfferDetailControl()
        {
            InitializeComponent();
        }
    }
}
