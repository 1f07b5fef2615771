using System.Security.Claims;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.PV.Shared.Senders;
using MapsterMapper;

namespace Lanlavik.PV.ParcelActivity.Activities.Endpoints;

/// <summary>
/// What the activity read endpoints share: the user id comes from the caller's claims, the query goes to its handler,
/// the value is mapped to its DTO, errors become problem responses.
/// </summary>
internal static class ActivityQuerySending
{
    public static async Task<IResult> SendForCallerAsync<TValue, TDto>(ISender sender, IMapper mapper, ClaimsPrincipal claimsPrincipal,
        Func<Guid, IQuery<TValue>> createQuery, CancellationToken cancellationToken)
    {
        Result<Guid> userIdResult = claimsPrincipal.GetUserId();
        if (userIdResult.IsError)
        {
            return userIdResult.Errors.ToProblemResult();
        }

        return (await sender.SendAsync(createQuery(userIdResult.Value), cancellationToken))
            .Match((value, _) => Results.Ok(mapper.Map<TDto>(value!)), ResultExtensions.ToProblemResult);
    }
}
