/*
 * Maps a POST route, internal/filters, under the activities group that returns a paged list of
 * activities chosen by filter criteria. The handler reads the caller's user id and domain id from
 * claims and stops with a problem result if either cannot be read. It then builds a query from the
 * bound request plus those two ids, dispatches it through the sender, and maps a success into a
 * PaginationOffset of ActivityGetDTOV2.
 */
using Asp.Versioning;
using Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;
using Lanlavik.PV.Shared.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Senders;
using Lanlavik.Web.Http;
using MapsterMapper;
using System.Security.Claims;

namespace Lanlavik.PV.ParcelActivity.Activities.Endpoints.GetActivitiesFilters
{
    /// <summary>
    /// GetActFilters Endpoint
    /// </summary>
    internal sealed class GetActivitiesFiltersEndpoint : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // The sort validation uses the same DTO type the handler returns and declares with
            // Produces.
            app.MapActivitiesGroup().MapPost("internal/filters", GetActivitiesFiltersAsync)
                .WithName(nameof(GetActivitiesFilters))
                .WithSummary("Récupère des interventions en fonction de critères de filtre et de pagination.")
                .WithDescription("Récupération des informations d'interventions du domaine en mettant en paramètre des filtres et de pagination.")
                .Produces<IPaginationOffset<ActivityGetDTOV2>>()
                .ProducesProblem(StatusCodes.Status400BadRequest)
                .ProducesProblem(StatusCodes.Status401Unauthorized)
                .ProducesProblem(StatusCodes.Status403Forbidden)
                .ProducesProblem(StatusCodes.Status404NotFound)
                .ProducesProblem(StatusCodes.Status500InternalServerError)
                .WithSortValidation<ActivityGetDTOV2>();
        }

        /// <summary>
        /// Handler Endpoint
        /// </summary>
        /// <param name="sender">Technical object which dispatches calls to the coresponding queries or commands</param>
        /// <param name="mapper">mapper object</param>
        /// <param name="request">GetActFilters request which contains DTO object</param>
        /// <param name="claimsPrincipal">Claim Security Permission</param>
        /// <param name="cancellationToken">For cancel action</param>
        /// <returns>
        /// http result
        /// </returns>
        [ApiAccessLevel(ApiAccessLevel.Default)]
        public static async Task<IResult> GetActivitiesFiltersAsync(ISender sender, IMapper mapper, [AsParameters] GetActivitiesFiltersRequest request, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken)
        {
            // The user id is checked first, so when both claims fail, only the user id errors
            // reach the caller.
            Result<Guid> userIdResult = claimsPrincipal.GetUserId();
            if(userIdResult.IsError)
            {
                return userIdResult.Errors.ToProblemResult();
            }

            Result<int> domainIdResult = claimsPrincipal.GetDomainId();
            if (domainIdResult.IsError)
            {
                return domainIdResult.Errors.ToProblemResult();
            }

            // The ids come from claims, not from the request, and are passed as mapping parameters
            // under the keys userId and domainId.
            GetActivitiesFiltersQuery query = mapper.From<GetActivitiesFiltersRequest>(request).AddParameters("userId", userIdResult.Value).AddParameters("domainId",domainIdResult.Value).AdaptToType<GetActivitiesFiltersQuery>();

            // On success the second callback argument is ignored and the mapped page is returned
            // with 200 OK. On error, ResultExtensions.ToProblemResult turns the errors into a
            // problem response.
            return (await sender.SendAsync(query, cancellationToken)).Match((activities, _) => Results.Ok(mapper.Map<PaginationOffset<ActivityGetDTOV2>>(activities)), ResultExtensions.ToProblemResult);
        }
    }
}
