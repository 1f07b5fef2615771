namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Menu des vidéos relatives à l'alerte sélectionnée, ouvert par le <see cref="VideoButton"/> : a pop-up that closes
	/// again when the user clicks elsewhere.
	/// </summary>
	public partial class VideoButtonMenu
		: Lanlavik.Windows.UIControl
	{
		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="VideoButtonMenu"/>.
		/// </summary>
		public VideoButtonMenu()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens (true) or closes (false) the menu.
		/// </summary>
		/// <param name="isOpen">Whether the menu is shown.</param>
		public void IsOpen(bool isOpen)
		{
			this.xPopup.IsOpen = isOpen;
		}
	}
}
