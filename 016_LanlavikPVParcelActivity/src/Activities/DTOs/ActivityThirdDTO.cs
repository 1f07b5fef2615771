using Lanlavik.PV.Shared;

#if NETSTANDARD
using IC;
#endif
#if NET
#endif

namespace Lanlavik.PV.ParcelActivity.Activities.DTOs;

// J'ai pris le parti, que pour ce type, d'identifier la classe par un type enregistrement car il est fréquent
// de manipuler des objets en lecture seulement, ce qui est le cas le plus souvent pour ce type d'objet.
// Le choix des enregistrements pour tous les autres types est également fondé sur le fait que l'équipe
// à plutôt l'habitude de manipuler cette typologie d'objets et que leurs sont d'utilisation est globalement
// plus simple que la classe ordinaire.
public record ActivityThirdDTO
{
	/// <summary>
	/// Identifiant du tiers.
	/// </summary>
	/// <value>
	/// Paramètre requis.
	/// </value>
	public required Guid ThirdId { get; init; }


	/// <summary>
	/// Identifiant du champ.
	/// </summary>
	/// <value>
	/// Paramètre requis.
	/// </value>
	public required Guid FieldId { get; init; }


	/// <summary>
	/// Temps de travail.
	/// </summary>
	/// <value>
	/// Paramètre optionnel.
	/// </value>
	public decimal? Duration { get; init; }
}
