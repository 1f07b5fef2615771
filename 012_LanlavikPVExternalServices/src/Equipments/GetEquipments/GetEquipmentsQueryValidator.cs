using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments;

/// <summary>
/// Validator for <see cref="GetEquipmentsQuery"/>.
/// Validates the structural fields of the request (contract code format, pagination logic).
/// </summary>
internal sealed class GetEquipmentsQueryValidator : AbstractValidator<GetEquipmentsQuery>
{
    /// <summary>
    /// Include merges the shared contract-code and pagination rules into this validator's single
    /// result.
    /// </summary>
    public GetEquipmentsQueryValidator(
        IValidator<IHaveContractCode> contractCodeValidator,
        IValidator<IPaginationRequest> paginationValidator)
    {
        // Contract code validation (inherited from IHaveContractCode)
        ClassLevelCascadeMode = CascadeMode.Continue;
        // With cascade mode Continue, every rule runs, so one response can report contract-code,
        // pagination, sort and DomainId errors together.
        Include(contractCodeValidator);
        Include(paginationValidator);

        // Domain-specific sort validation
        RuleFor(x => x.Sort)
            .Sort(required: true)
            .WithResultError(GetEquipmentsErrors.InvalidSort());

        // Domain-specific cross-concern validation: DomainId must be positive
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(GetEquipmentsErrors.InvalidDomainId());
    }
}
