/*
 * Describes a query whose result is a read-only set of GUIDs for one user, domain and contract
 * code, with an optional from-date-time that defaults to null.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

public sealed record GetDeletedFieldIdsQuery(
    Guid AuthenticatedUserId,
    int DomainId,
    string ContractCode,
    DateTime? FromDateTime = null) : IQuery<IReadOnlySet<Guid>>, IHaveContractCode, IObjectParameter;
