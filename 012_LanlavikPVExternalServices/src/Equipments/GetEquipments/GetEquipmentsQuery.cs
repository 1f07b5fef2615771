/*
 * Query record asking for one page of equipment within a domain for an authenticated user and
 * contract code, answered with an offset-paginated list of equipment responses.
 */
using System;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments;

/// <summary>
/// Page defaults to 1, Limit to 50 and Sort to an empty string.
/// </summary>
public sealed record GetEquipmentsQuery(
    int DomainId,
    Guid AuthenticatedUserId,
    string ContractCode,
    int Page = 1,
    int Limit = 50,
    string Sort = "") : IQuery<IPaginationOffset<GetEquipmentResponse>>, IHaveContractCode, IObjectParameter, IPaginationRequest;
