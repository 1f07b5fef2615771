/*
 * Validates a single equipment query. It applies the shared contract code rules, requires a
 * non-empty EquipmentId and requires a DomainId above zero, mapping each failure to its result
 * error.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment;

internal sealed class GetEquipmentQueryValidator : AbstractValidator<GetEquipmentQuery>
{
    public GetEquipmentQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue runs every rule, so a query with an empty EquipmentId and a DomainId of 0
        // reports both errors.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);

        RuleFor(x => x.EquipmentId)
            .NotEmpty()
            .WithResultError(GetEquipmentErrors.InvalidEquipmentId());

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(GetEquipmentErrors.InvalidDomainId());
    }
}
