/*
 * Request records for the activity endpoints; three carry only an activity Guid.
 */
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.ParcelActivity.Activities.Endpoints;

/// <summary>
/// FromDateTime comes from the query string and is null when omitted.
/// </summary>
internal sealed record GetDeletedActivityIdsRequest(
    [FromQuery]
    DateTime? FromDateTime = null);

internal sealed record GetActivityRequest(Guid Id);

internal sealed record GetActivityAgriculturalContractorsRequest(Guid Id);

internal sealed record GetActivityCoreRequest(Guid Id);
