namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
	/// <summary>
	/// Logique d'interaction pour InputFertilizerDeliveryNoteDetailForm.xaml
	/// </summary>
	public partial class InputFertilizerDeliveryNoteDetailForm
	{
		public InputFertilizerDeliveryNoteDetailForm()
		{
			// Named tabs and grid columns stay null until InitializeComponent has run.
			InitializeComponent();
		}
	}
}
