/*
 * Validates a city query, then asks the consent tool to run the cities strategy under the caller's
 * consent, yielding a paged list of city responses. Validation failures return early as errors.
 * Otherwise the strategy is initialized with the query, supplies the consent parameters and is
 * itself passed to the consent tool.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Cities.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Cities.GetCities;

/// <summary>
/// Handles the retrieval of cities.
/// </summary>
internal class GetCitiesQueryHandler(
    IConsentTool<IPaginationOffset<GetCityResponse>> consentTools,
    IGetCitiesStrategy strategy, IValidator<GetCitiesQuery> validator)
    : IGetCitiesQueryHandler
{
    /// <inheritdoc cref="IGetCitiesQueryHandler.Handle" />
    public async Task<Result<IPaginationOffset<GetCityResponse>>> Handle(GetCitiesQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }
        // Initialize must run before the property reads below so that ContractId, ActionToRealize
        // and Concept reflect this query.
        strategy.Initialize(query);
        return await consentTools.ExecuteAsync(new ConsentToolsQueryParameters
        {
            AuthenticatedUserId = query.AuthenticatedUserId,
            DomainId = query.DomainId,
            ActionToRealize = strategy.ActionToRealize,
            Concept = strategy.Concept,
            ContractId = strategy.ContractId
        }, strategy, cancellationToken);
    }
}
