/*
 * Handles a decision-tool data query in three steps. It validates the query, initialises the
 * strategy with it, and hands both the consent parameters and the strategy to the consent tool.
 * The consent tool returns either a paginated result or errors.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Fertilizing.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Fertilizing.GetFertiPlotsDecisionToolData;

internal class GetFertiPlotsDecisionToolDataQueryHandler(
    IConsentTool<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>> consentTools,
    IGetFertiPlotsDecisionToolDataStrategy strategy,
    IValidator<GetFertiPlotsDecisionToolDataQuery> validator)
    : IGetFertiPlotsDecisionToolDataQueryHandler
{
    public async Task<Result<IPaginationOffset<GetFertiPlotsDecisionToolDataResponse>>> Handle(GetFertiPlotsDecisionToolDataQuery query,
        CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        // Validation failures return here, so the strategy is never initialised and the consent
        // tool is never called.
        if (!validationResult.IsValid) return validationResult.ToErrors();

        // Initialize must run before the parameters are built, because only Initialize sets
        // ContractId.
        strategy.Initialize(query);

        var cpa = new ConsentToolsQueryParameters
        {
            DomainId = query.DomainId,
            AuthenticatedUserId = query.AuthenticatedUserId,
            ContractId = strategy.ContractId,
            Concept = strategy.Concept,
            ActionToRealize = strategy.ActionToRealize
        };

        return await consentTools.ExecuteAsync(cpa, strategy, cancellationToken);
    }
}
