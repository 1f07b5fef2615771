/*
 * Validates a crop-list query and, only if it passes, runs the list strategy through the consent
 * tool, which returns a paginated offset of crops. An invalid query returns its errors without
 * initializing the strategy or calling the consent tool.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrops;

internal class GetCropsQueryHandler(
    IConsentTool<IPaginationOffset<GetCropResponse>> consentTools,
    IGetCropsStrategy strategy,
    IValidator<GetCropsQuery> validator)
    : IGetCropsQueryHandler
{
    public async Task<Result<IPaginationOffset<GetCropResponse>>> Handle(GetCropsQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);

        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // Comes before the parameter object because ContractId, Concept and ActionToRealize are
        // read from the strategy right after, once it holds this query.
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
