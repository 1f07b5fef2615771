using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Price
{
	/// <summary>
	/// Une opération de stock correspondant à une entrée en stock (achat ou stocké).
	/// </summary>
	public class Input
	{
		/// <summary>
		/// Date de l'entrée en stock.
		/// </summary>
		public System.DateTime Date { get; set; }

		/// <summary>
		/// Référence vers l'objet Engine de l'aliment entrant.
		/// </summary>
		public Supply Supply { get; internal set; }

		/// <summary>
		/// Récolte correspondant à l'entrée de stock.
		/// </summary>
		public HarvestYear HarvestYear { get; set; }

		/// <summary>
		/// Type d'entrée de stock (Achat ou Stocké).
		/// </summary>
		public ItemKind ItemKind { get; set; }

		/// <summary>
		/// Quantité totale de l'aliment disponible (stock initial + entrée). 
		/// </summary>
		public decimal Quantity { get; set; }

		/// <summary>
		/// Référence vers la prochaine entrée de stock.
		/// </summary>
		public Input NextInput { get; set; }
		/// <summary>
		/// Valeur de l'aliment entrant, égale a la valeur du précédent reliquat si l'entrée est décomptée
		/// </summary>
		public decimal Price { get; set; }

		/// <summary>
		/// Liste des consommations pour cette entrée. Le dictionnaire contient une référence vers la sortie et la quantité consommée par cette sortie.
		/// </summary>
		public Dictionary<Output, decimal> Consommations { get; set; }

		/// <summary>
		/// On conserve l'Id de l'écriture d'entrée dans stock si elle consomme du reliquat, pour le SP de calcul du tarif de sortie
		/// </summary>
		public System.Guid SupplyEntryId { get; internal set; }

		/// <summary>
		/// Starts with no consumptions, so the whole Quantity is available.
		/// </summary>
		public Input()
		{
			Consommations = new Dictionary<Output, decimal>();
		}

		/// <summary>
		/// Retourne la quantité non utilisée par les sorties.
		/// </summary>
		/// <returns></returns>
		public decimal GetAvailableQuantity()
		{
			// Quantity minus everything consumed by withdrawals of any year; negative if
			// over-consumed.
			return Quantity - Consommations.Values.Sum();
		}

		/// <summary>
		/// Retourne la quantité non utilisée par les sorties.
		/// </summary>
		/// <returns></returns>
		public decimal GetAvailableQuantity(HarvestYear harvestYearMax)
		{
			// Only withdrawals up to the given year are deducted, so a later year's consumption
			// does not lower an earlier year's remaining stock. Example: 100 in, 30 taken in year
			// 1 and 20 in year 2 gives 70 for year 1.
			return Quantity - Consommations.Where(output => output.Key.HarvestYear.YearId <= harvestYearMax.YearId).Select(item => item.Value).Sum();
		}
	}
}
