using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// The detail of a claim, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputClaimDetailControl : UIControl
    {
        public InputClaimDetailControl()
        {
            InitializeComponent();
        }
    }
}
