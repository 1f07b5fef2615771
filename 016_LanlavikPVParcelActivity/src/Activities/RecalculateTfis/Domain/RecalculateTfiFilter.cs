namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Domain;

/// <summary>
/// Encapsule les critères de filtrage des activités à recalculer.
/// </summary>
public sealed record RecalculateTfiFilter(Guid HarvestYearId, Guid FarmId, int DomainId, Guid UserId);
