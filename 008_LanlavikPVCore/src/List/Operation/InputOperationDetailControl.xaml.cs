using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Operation
{
    /// <summary>
    /// The detail of a operation, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputOperationDetailControl : UIControl
    {
        public InputOperationDetailControl()
        {
            InitializeComponent();
        }
    }
}
