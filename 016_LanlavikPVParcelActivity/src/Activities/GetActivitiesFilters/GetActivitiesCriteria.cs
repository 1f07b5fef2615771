using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;

/// <summary>
/// Init-only filter set: DomainId and PaginationParameter must be given in the initializer or the
/// code will not compile. The id sets start empty rather than null and drop duplicate ids. Record
/// equality compares these sets by reference, so two criteria holding the same ids are not equal.
/// </summary>
public sealed record GetActivitiesCriteria
{
	#region Parameters

	/// <summary>
	/// Identifiant(s) du/des champs.
	/// </summary>
	/// <value> Paramètre requis. </value>
	public HashSet<Guid> FieldIds { get; init; } = new();


	/// <summary>
	/// Identifiant(s) du/des exploitation(s).
	/// </summary>
	/// <value> Paramètre requis. </value>
	public HashSet<Guid> FarmIds { get; init; } = new();


	/// <summary>
	/// Identifiant d'année de récolte.
	/// </summary>
	/// <value> Paramètre optionnel. </value>
	public Guid? HarvestYearId { get; init; }


	/// <summary>
	/// Identifiant(s) des opérations.
	/// </summary>
	/// <value> Paramètre optionnel. </value>
	public HashSet<Guid>? OperationIds { get; init; } = new();


	/// <summary>
	/// Statut(s) de l'action.
	/// </summary>
	/// <value> Paramètre optionnel. </value>
	public ActionStatuses Status { get; init; }


	/// <summary>
	/// Identifiant(s) des activités.
	/// </summary>
	/// <value> Paramètre optionnel. </value>
	public HashSet<Guid> ActivityIds { get; init; } = new();


	/// <summary>
	/// Date à partir de laquelle il faut récupérer les données.
	/// </summary>
	/// <value> Paramètre optionnel. </value>
	public DateTime? FromDateTime { get; init; }


	/// <summary>
	/// Identifiant du domaine.
	/// </summary>
	/// <value> Paramètre requis. </value>
	public required Int32 DomainId { get; init; }

	/// <summary>
	/// Paramètres de pagination.
	/// </summary>
	/// <value> Paramètre requis.</value>
	public required PaginationParameter PaginationParameter { get; init; }


	#endregion
}
