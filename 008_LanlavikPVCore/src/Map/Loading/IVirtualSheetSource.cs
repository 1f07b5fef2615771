namespace Lanlavik.PV.Core.Map.Loading
{
	/// <summary>
	/// Classe permettant d'associer une source de calque virtuel et son contenu.
	/// </summary>
	public interface IVirtualSheetSource
	{
		/// <summary>
		/// Retourne le contenu du calque virtuel.
		/// </summary>
		VirtualSheetSourceContent Content { get; }
	}
}
