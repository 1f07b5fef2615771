using System.Windows.Controls;

namespace Lanlavik.PV.Core.Action.CompleteRealized
{
    /// <summary>
    /// A control the page CompleteRealizedForm.xaml shows and the first commit does not hold: a plain page; the screen gives its surface column
    /// header.
    /// </summary>
    public partial class ActionsGrid : UserControl
    {
        public ActionsGrid()
        {
            InitializeComponent();
        }
    }
}
