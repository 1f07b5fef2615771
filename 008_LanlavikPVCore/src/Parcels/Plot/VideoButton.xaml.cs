namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Bouton permettant d'accéder à l'ensemble des vidéos relatives à l'alerte sélectionnée.
	/// </summary>
	public partial class VideoButton
		: Lanlavik.Windows.UIControl
	{
		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="VideoButton"/>.
		/// </summary>
		public VideoButton()
		{
			// This creates xVideoButton and xMenu and hooks up the Click handler, so it must run
			// before either field is used.
			InitializeComponent();
		}

		/// <summary>
		/// Gestion du click sur le bouton central.
		/// </summary>
		/// <param name="sender">Element déclencheur de l'événement.</param>
		/// <param name="e">Paramètres de l'événement déclenché.</param>
		private void XVideoButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The menu comes after the button in the Grid, so it is drawn over it; each click only
			// asks it to open.
			this.xMenu.IsOpen(true);
		}
	}
}
