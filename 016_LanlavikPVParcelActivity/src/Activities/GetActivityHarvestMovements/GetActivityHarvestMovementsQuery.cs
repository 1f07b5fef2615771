using System.Collections.Generic;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;


namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityHarvestMovements;

/// <summary>
///     Get Activity Harvest Movements Query mapped from application json contract
/// </summary>
/// <param name="ActivityId">unique identifier of activity type in the domain, mapped from uuid</param>
/// <param name="UserId">unique identifier of the end user</param>
public sealed record GetActivityHarvestMovementsQuery(  global::System.Guid ActivityId, global::System.Guid UserId ) : IQuery<IReadOnlyCollection<HarvestMovement>>
{	
}
