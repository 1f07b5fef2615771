using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  ///   Interaction logic for OFAGCropSynthesisUsercontrol.xaml.
  /// </summary>
  public partial class OFAGCropSynthesisUserControl : GroupBox
  {
    /// <summary>
    ///   Initializes a new instance of the OFAGCropSynthesisUsercontrol class.
    /// </summary>
    public OFAGCropSynthesisUserControl()
    {
      // InitializeComponent loads the XAML content and must run before any named element is used.
      InitializeComponent();
    }
  }
}
