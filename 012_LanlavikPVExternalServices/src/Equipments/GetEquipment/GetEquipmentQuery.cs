using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Requests;
using MapsterMapper;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment;

/// <summary>
/// The <see cref="GetEquipmentQuery"/>.
/// </summary>
/// <param name="DomainId">The domain id.</param>
/// <param name="AuthenticatedUserId">The id of the authenticated user.</param>
/// <param name="ContractCode">The code of the contract.</param>
/// <param name="EquipmentId">The id of the equipment.</param>
public sealed record GetEquipmentQuery(int DomainId, Guid AuthenticatedUserId, string ContractCode, Guid EquipmentId)
    : IQuery<GetEquipmentResponse>, IHaveContractCode, IObjectParameter
{ }
