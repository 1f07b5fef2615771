namespace Lanlavik.PV.Core.Parcels.Plot
{
	using Lanlavik.Windows;

	/// <summary>
	/// Logique d'interaction pour PlotPERDetailControl.xaml
	/// </summary>
	public partial class PlotPERDetailControl : UIControl
	{
		public PlotPERDetailControl() : base()
		{
			// Creates the four XAML lookups; their named fields stay null until then.
			InitializeComponent();
		}
	}
}
