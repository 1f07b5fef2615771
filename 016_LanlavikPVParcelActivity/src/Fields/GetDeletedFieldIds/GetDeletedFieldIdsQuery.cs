using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Fields.GetDeletedFieldIds;

/// <summary>
/// Ids of the domain's fields deleted since a date (all of them when no date is given).
/// </summary>
public sealed record GetDeletedFieldIdsQuery(
    int DomainId,
    Guid UserId,
    DateTime? FromDateTime = null
) : IQuery<IReadOnlySet<Guid>>;
