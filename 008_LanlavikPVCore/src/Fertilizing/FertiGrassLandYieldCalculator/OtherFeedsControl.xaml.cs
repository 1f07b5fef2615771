/*
 * Code-behind for a UIControl whose only logic builds its XAML-defined layout when constructed.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator
{
	public partial class OtherFeedsControl : UIControl
	{
		public OtherFeedsControl()
		{
			this.InitializeComponent();
		}
	}
}
