/*
 * Validates a single-field query: the contract-code rules are included, and FieldId must pass
 * NotEmpty.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;

internal sealed class GetFieldQueryValidator : AbstractValidator<GetFieldQuery>
{
    public GetFieldQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue keeps checking FieldId even when the contract code fails, so both errors can be
        // reported together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(a => a.FieldId)
            .NotEmpty()
            .WithResultError(Error.Validation(nameof(GetFieldQuery.FieldId), "Must not be empty"));
    }
}
