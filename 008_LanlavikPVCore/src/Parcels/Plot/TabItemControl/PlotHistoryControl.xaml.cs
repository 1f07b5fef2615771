namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
	/// <summary>
	/// Logique d'interaction pour PlotHistoryControl.xaml
	/// </summary>
	public partial class PlotHistoryControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlotHistoryControl"/> class.
		/// </summary>
		public PlotHistoryControl()
		{
			// InitializeComponent creates the history grid and its named columns; any code setting
			// their bindings or headers must run after this call.
			this.InitializeComponent();
		}
	}
}
