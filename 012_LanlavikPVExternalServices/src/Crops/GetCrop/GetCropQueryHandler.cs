/*
 * Validates a single-crop query and, only if it passes, hands it to the consent tool together with
 * the crop strategy, which performs the read once consent is checked. An invalid query returns its
 * errors before the strategy is touched.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Crops.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrop;

internal class GetCropQueryHandler(
    IConsentTool<GetCropResponse> consentTools,
    IGetCropStrategy strategy,
    IValidator<GetCropQuery> validator)
    : IGetCropQueryHandler
{
    public async Task<Result<GetCropResponse>> Handle(GetCropQuery query, CancellationToken cancellationToken)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);

        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // Must run before the parameters are built, because it stores the query and parses
        // ContractCode into ContractId.
        strategy.Initialize(query);

        return await consentTools.ExecuteAsync(
            new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                ContractId = strategy.ContractId,
                Concept = strategy.Concept,
                ActionToRealize = strategy.ActionToRealize,
                AuthenticatedUserId = query.AuthenticatedUserId
            },
            strategy,
            cancellationToken);
    }
}
