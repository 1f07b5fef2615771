namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
	/// <summary>
	/// Logique d'interaction pour MileosTabContent.xaml
	/// </summary>
	public partial class MileosTabContent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MileosTabContent"/> class.
		/// </summary>
		public MileosTabContent()
		{
			// InitializeComponent loads the markup, including the x:Name field, so it must run
			// before any other code in this constructor touches the control.
			this.InitializeComponent();
		}
	}
}
