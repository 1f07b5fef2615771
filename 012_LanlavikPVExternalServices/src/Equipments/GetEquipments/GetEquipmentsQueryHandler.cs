/*
 * Answers an equipment list query. The query is validated first. A strategy built from the query
 * then supplies the concept, action and contract id. Together with the caller's user and domain
 * ids, these form the consent parameters, which are handed to the consent tool along with the
 * strategy itself.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments.Abstractions;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments;

internal sealed class GetEquipmentsQueryHandler(
    IValidator<GetEquipmentsQuery> validator,
    IGetEquipmentsQueryStrategyFactory strategyFactory,
    IConsentTool<IPaginationOffset<GetEquipmentResponse>> consentTool)
    : IQueryHandler<GetEquipmentsQuery, IPaginationOffset<GetEquipmentResponse>>
{
    public async Task<Result<IPaginationOffset<GetEquipmentResponse>>> HandleAsync(GetEquipmentsQuery query, CancellationToken cancellationToken = default)
    {
        var validation = await validator.ValidateAsync(query, cancellationToken);
        if (!validation.IsValid)
        {
            // A failed validation returns its errors as the result, so no strategy is created for
            // an invalid query.
            return validation.ToErrors();
        }

        // This must run before the parameters below are built, because ContractId is only set when
        // the factory initializes the strategy.
        var strategy = await strategyFactory.CreateAsync(query);

        return await consentTool.ExecuteAsync(new ConsentToolsQueryParameters
        {
            AuthenticatedUserId = query.AuthenticatedUserId,
            DomainId            = query.DomainId,
            ActionToRealize     = strategy.ActionToRealize,
            Concept             = strategy.Concept,
            ContractId          = strategy.ContractId
        },
            strategy,
            cancellationToken);
    }
}
