/*
 * Answers a paged phytos query by validating it, preparing the strategy from it, and then handing
 * the strategy to the consent tool. The consent tool also gets the caller's domain and user, plus
 * the contract, concept and action read from the strategy.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Business.Phytos.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Business.Phytos.GetPhytos;

internal class GetPhytosQueryHandler(
    IConsentTool<IPaginationOffset<GetPhytoResponse>> consentTools,
    IGetPhytosStrategy strategy,
    IValidator<GetPhytosQuery> validator) : IGetPhytosQueryHandler
{
    public async Task<Result<IPaginationOffset<GetPhytoResponse>>> Handle(GetPhytosQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Invalid input returns the validation errors before the strategy or the consent tool
            // is touched.
            return validationResult.ToErrors();
        }

        // Must come before the parameters are built, because ContractId is only assigned inside
        // Initialize.
        strategy.Initialize(query);

        return await consentTools.ExecuteAsync(
            new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize
            },
            strategy,
            cancellationToken);
    }
}
