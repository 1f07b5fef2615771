/*
 * Query record whose result is a read-only set of deleted activity ids.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

/// <summary>
/// The user id comes before DomainId here, unlike GetActivityQuery; FromDateTime may be omitted and
/// defaults to null.
/// </summary>
public sealed record GetDeletedActivityIdsQuery(Guid AuthenticatedUserId, int DomainId, string ContractCode, DateTime? FromDateTime = null)
    : IQuery<IReadOnlySet<Guid>>, IObjectParameter, IHaveContractCode;
