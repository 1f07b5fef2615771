namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
  using System.Windows.Controls;

  using Lanlavik.Windows;
  using Lanlavik.Windows.Controls;

  /// <summary>
  /// Interaction logic for InputCadastralPlotDetailControl.xaml
  /// </summary>
  public partial class InputCadastralPlotDetailControl : UIControl
  {
    /// <summary>
    /// Gets or sets the module.
    /// </summary>
    /// <value>The module.</value>
    public InputCadastralPlotModule Module { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InputCadastralPlotDetailControl"/> class.
    /// </summary>
    public InputCadastralPlotDetailControl()
    {
      // Loads the XAML and assigns the named fields xTabControl, xSurfaceUnit, xMapSurfaceUnit and
      // Comment, which are null before this call; Module stays unset until a caller assigns it.
      this.InitializeComponent();
    }
  }
}
