using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>
    /// A control the page InputAssistanceActionForm.xaml shows and the first commit does not hold: a plain page, with nothing the
    /// screen's code reads.
    /// </summary>
    public partial class UpdateOldRefPhytoControl : UIControl
    {
        public UpdateOldRefPhytoControl()
        {
            InitializeComponent();
        }
    }
}
