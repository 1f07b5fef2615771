/*
 * Immutable request for one field by its Guid, carrying the user, domain and an optional contract
 * code.
 */
using Lanlavik.PV.ExternalServices.Common;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;

public sealed record GetFieldQuery(Guid AuthenticatedUserId, int DomainId, Guid FieldId, string? ContractCode) : IHaveContractCode;
