using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// The detail of an external third (its name first), as its screen, its lookups' add commands and the screen's modal
    /// copy show it.
    /// </summary>
    public partial class InputExternalThirdDetailControl : UIControl
    {
        public InputExternalThirdDetailControl()
        {
            InitializeComponent();
        }

        /// <summary>Whose external third the detail shows (the mode of the module it is shown for).</summary>
        public ExternalThirdMode Mode { get; set; }
    }
}
