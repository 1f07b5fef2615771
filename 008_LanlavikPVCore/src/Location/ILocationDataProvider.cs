using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.Location
{
	/// <summary>
	/// Fournisseur de données de localisation.
	/// </summary>
	public interface ILocationDataProvider
	{
		/// <summary>
		/// Récupère une ville à partir de son identifiant.
		/// </summary>
		/// <param name="cityId">Identifiant de la ville recherchée.</param>
		Lanlavik.Data.BusinessResult<Lanlavik.Progiciel.Data.PostalAddress.City> GetUserCityFromId(string cityId);
	}
}
