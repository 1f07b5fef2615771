/*
 * Immutable query pairing activity and user ids, answered by a read-only collection of
 * ActivityFarmLabor entries.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityFarmLabors;

public sealed record GetActivityFarmLaborsQuery(Guid ActivityId, Guid UserId) : IQuery<IReadOnlyCollection<ActivityFarmLabor>>;
