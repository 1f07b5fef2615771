/*
 * Immutable query message pairing an activity id with a user id, answered by one ActivityCore.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityCore;

public sealed record GetActivityCoreQuery(Guid ActivityId, Guid UserId) : IQuery<ActivityCore>;
