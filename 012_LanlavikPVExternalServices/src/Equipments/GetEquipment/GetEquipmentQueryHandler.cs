/*
 * Answers a single equipment query in three steps. It validates the query, gets an initialized
 * strategy from the factory, and then passes the strategy to the consent tool along with consent
 * parameters built from the query and the strategy. A validation failure returns its errors at
 * once, before any strategy is created.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipment.Abstractions;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment;

internal sealed class GetEquipmentQueryHandler(
    IValidator<GetEquipmentQuery> validator,
    IGetEquipmentQueryStrategyFactory strategyFactory,
    IConsentTool<GetEquipmentResponse> consentTool)
    : IQueryHandler<GetEquipmentQuery, GetEquipmentResponse>
{
    private readonly IValidator<GetEquipmentQuery> _validator = validator;
    private readonly IGetEquipmentQueryStrategyFactory _strategyFactory = strategyFactory;
    private readonly IConsentTool<GetEquipmentResponse> _consentTool = consentTool;

    public async Task<Result<GetEquipmentResponse>> HandleAsync(GetEquipmentQuery query,
        CancellationToken cancellationToken = default)
    {
        var validationResult = await _validator
            .ValidateAsync(query, cancellationToken);
        // Returning here matters because the next step parses ContractCode with Guid.Parse, which
        // throws on a malformed value instead of producing a result error.
        if (!validationResult.IsValid)
            return validationResult.ToErrors();

        var strategy =
            await _strategyFactory.CreateAsync(query);

        // ActionToRealize, Concept and ContractId are read from the strategy after Initialize has
        // set them. The strategy itself is also what the consent tool is given to run, and the
        // tool's result is returned unchanged.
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
