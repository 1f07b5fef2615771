/*
 * Serves a paged query for other supplies, returning either an offset page of supply responses or
 * the validation errors. The query is validated and the strategy is initialized with it. The
 * consent tool then receives parameters built from the query's domain and authenticated user plus
 * the strategy's contract id, concept and action, along with the strategy itself.
 */
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Handlers;
using FluentValidation;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupplies;

internal class GetOtherSuppliesQueryHandler : IGetOtherSuppliesQueryHandler
{
    private readonly IConsentTool<IPaginationOffset<GetOtherSupplyResponse>> consentTools;
    private readonly IGetOtherSuppliesStrategy strategy;
    private readonly IValidator<GetOtherSuppliesQuery> validator;

    public GetOtherSuppliesQueryHandler(IConsentTool<IPaginationOffset<GetOtherSupplyResponse>> consentTools,
                               IGetOtherSuppliesStrategy strategy,
                               IValidator<GetOtherSuppliesQuery> validator)
    {
        this.consentTools = consentTools;
        this.strategy = strategy;
        this.validator = validator;
    }

    public async Task<Result<IPaginationOffset<GetOtherSupplyResponse>>> Handle(
        GetOtherSuppliesQuery query,
        CancellationToken cancellationToken)
    {
        var validation = await validator.ValidateAsync(query, cancellationToken);

        if (!validation.IsValid)
        {
            // Returning before Initialize means the strategy is only ever primed with queries that
            // passed validation.
            return validation.ToErrors();
        }

        // This must come before the parameters are built, because ContractId, Concept and
        // ActionToRealize are read from the strategy right after it.
        this.strategy.Initialize(query);

        var parameter = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = this.strategy.ContractId,
            Concept = this.strategy.Concept,
            ActionToRealize = this.strategy.ActionToRealize,
        };

        return await this.consentTools.ExecuteAsync(parameter, this.strategy, cancellationToken);
    }
}
