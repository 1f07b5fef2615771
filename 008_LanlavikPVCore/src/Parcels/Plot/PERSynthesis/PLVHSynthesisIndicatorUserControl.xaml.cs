using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  /// Interaction logic for PLVHSynthesisIndicatorUserControl.xaml
  /// </summary>
  public partial class PLVHSynthesisIndicatorUserControl : GroupBox
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PLVHSynthesisIndicatorUserControl" /> class.
    /// </summary>
    public PLVHSynthesisIndicatorUserControl()
    {
      // InitializeComponent builds the indicator's XAML tree. The control has no code-behind logic
      // beyond this.
      InitializeComponent();
    }
  }
}
