using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	/// <summary>
	/// Interaction logic for FertilizerSynthesisControl.xaml
	/// </summary>
	public partial class FertilizerSynthesisControl : UIControl
	{
		public FertilizerSynthesisControl()
		{
			// Loads the markup, which declares no content, so the control starts empty.
			InitializeComponent();
		}
	}
}
