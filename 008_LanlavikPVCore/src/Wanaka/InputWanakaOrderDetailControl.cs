using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using IWC = Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Wanaka
{
	/// <summary>Detail</summary>
	public partial class InputWanakaOrderDetailControl : UIControl
	{
		#region Constructors

		/// <summary>Initialises a new instance of the <see cref="InputWanakaOrderDetailControl"/> class.</summary>
		public InputWanakaOrderDetailControl()
		{
			// Loads the XAML-defined tabs and plot grid; the named fields such as xPlotDataGrid
			// are null until this call has run.
			this.InitializeComponent();
		}
		#endregion
	}
}
