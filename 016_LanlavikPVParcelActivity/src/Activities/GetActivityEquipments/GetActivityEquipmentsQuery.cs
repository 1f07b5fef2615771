/*
 * Query carrying an activity id and a user id, answered with a read-only collection of
 * EquipmentActivity.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityEquipments;

public sealed record GetActivityEquipmentsQuery(Guid ActivityId, Guid UserId) : IQuery<IReadOnlyCollection<EquipmentActivity>>;
