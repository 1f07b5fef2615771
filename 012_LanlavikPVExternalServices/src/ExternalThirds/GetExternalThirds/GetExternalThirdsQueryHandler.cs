/*
 * Handles the paged list query of external thirds. It validates the query, asks the factory for a
 * strategy initialized with it, then passes the strategy to the consent tool. The consent
 * parameters come from both the query and the strategy, and the handler itself never calls the
 * adapter.
 */
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds.Abstractions;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;
using FluentValidation;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;

internal sealed class GetExternalThirdsQueryHandler : IQueryHandler<GetExternalThirdsQuery, IPaginationOffset<GetExternalThirdResponse>>
{
    private readonly IValidator<GetExternalThirdsQuery> _validator;
    private readonly IGetExternalThirdsQueryStrategyFactory _strategyFactory;
    private readonly IConsentTool<IPaginationOffset<GetExternalThirdResponse>> _consentTool;

    public GetExternalThirdsQueryHandler(
        IValidator<GetExternalThirdsQuery> validator,
        IGetExternalThirdsQueryStrategyFactory strategyFactory,
        IConsentTool<IPaginationOffset<GetExternalThirdResponse>> consentTool)
    {
        _validator = validator;
        _strategyFactory = strategyFactory;
        _consentTool = consentTool;
    }

    public async Task<Result<IPaginationOffset<GetExternalThirdResponse>>> HandleAsync(GetExternalThirdsQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);

        if (!validationResult.IsValid)
        {
            // Returning here, before the factory call, means Initialize only runs on queries that
            // passed validation; Initialize throws when ContractCode is not parseable as a Guid.
            return validationResult.ToErrors();
        }

        var strategy = await _strategyFactory.CreateAsync(query);
        // ContractId, Concept and ActionToRealize are read from the strategy, so they carry the
        // right values only because Initialize already ran inside CreateAsync.
        return await _consentTool.ExecuteAsync(new ConsentToolsQueryParameters
        {
            AuthenticatedUserId = query.AuthenticatedUserId,
            DomainId = query.DomainId,
            ActionToRealize = strategy.ActionToRealize,
            Concept = strategy.Concept,
            ContractId = strategy.ContractId
        }, strategy, cancellationToken);
    }
}
