/*
 * Immutable query pairing activity and user ids, answered by a read-only collection of
 * FertiActivity entries.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityFertilizers;

public sealed record GetActivityFertilizersQuery(Guid ActivityId, Guid UserId) : IQuery<IReadOnlyCollection<FertiActivity>>;
