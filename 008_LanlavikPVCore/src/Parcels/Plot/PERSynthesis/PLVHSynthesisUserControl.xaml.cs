/*
 * A GroupBox-based control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Logique d'interaction pour PLVHSynthesisUserControl.xaml
    /// </summary>
    public partial class PLVHSynthesisUserControl : GroupBox
    {
        public PLVHSynthesisUserControl()
        {
            InitializeComponent();
        }
    }
}
