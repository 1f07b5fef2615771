using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  /// Interaction logic for OFAGGroupingHistogramUsercontrol.xaml
  /// </summary>
  public partial class OFAGGroupingHistogramUserControl : GroupBox
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="OFAGGroupingHistogramUserControl" /> class.
    /// </summary>
    public OFAGGroupingHistogramUserControl()
    {
      // InitializeComponent builds the histogram's XAML tree. All display logic lives in the bound
      // views, so the constructor does nothing else.
      InitializeComponent();
    }
  }
}
