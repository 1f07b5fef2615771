using Asp.Versioning;
using Lanlavik.PV.ParcelActivity.Fields.GetDeletedFieldIds;
using Lanlavik.PV.Shared.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Senders;
using Lanlavik.Web.Http;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace Lanlavik.PV.ParcelActivity.Fields.Endpoints.GetDeletedFieldIds;

internal sealed class GetDeletedFieldIdsEndpoint : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapFieldsGroup().MapGet("internal/removed", GetDeletedFieldIdsAsync)
            .WithName("DeletedItemsFieldInternal")
            .WithSummary("Récupère les identifiants des parcelles supprimées du domaine depuis une date.")
            .Produces<IEnumerable<Guid>>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status401Unauthorized)
            .ProducesProblem(StatusCodes.Status500InternalServerError);
    }

    [ApiAccessLevel(ApiAccessLevel.Default)]
    public static async Task<IResult> GetDeletedFieldIdsAsync(ISender sender, [FromQuery] DateTime? fromDateTime, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken)
    {
        Result<Guid> userIdResult = claimsPrincipal.GetUserId();
        if (userIdResult.IsError)
        {
            return userIdResult.Errors.ToProblemResult();
        }

        Result<int> domainIdResult = claimsPrincipal.GetDomainId();
        if (domainIdResult.IsError)
        {
            return domainIdResult.Errors.ToProblemResult();
        }

        var query = new GetDeletedFieldIdsQuery(domainIdResult.Value, userIdResult.Value, fromDateTime);
        return (await sender.SendAsync(query, cancellationToken)).Match((ids, _) => Results.Ok(ids), ResultExtensions.ToProblemResult);
    }
}
