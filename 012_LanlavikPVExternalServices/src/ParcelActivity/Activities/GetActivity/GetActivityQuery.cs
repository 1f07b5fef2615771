/*
 * Immutable query record asking for one activity by its id, scoped by domain, authenticated user
 * and contract code, answered with GetActivityResponse.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity;

public sealed record GetActivityQuery(int DomainId, Guid AuthenticatedUserId, Guid ActivityId, string ContractCode)
    : IQuery<GetActivityResponse>, IObjectParameter, IHaveContractCode;
