using Lanlavik.PV.Shared;

#if NETSTANDARD
using IC;
#endif
#if NET
#endif

namespace Lanlavik.PV.ParcelActivity.Activities.DTOs;

public record ActivityEquipmentDTO
{
	/// <summary>
	/// Identifiant de l'équipement.
	/// </summary>
	/// <value> Paramètre requis. </value>
	public required Guid EquipmentId { get; init; }


	/// <summary>
	/// Identifiant du champ.
	/// </summary>
	/// <value> Paramètre requis. </value>
	public required Guid FieldId { get; init; }


	/// <summary>
	/// Temps de travail.
	/// </summary>
	/// <value> Paramètre optionnel. </value>
	public decimal? Duration { get; init; }
}
