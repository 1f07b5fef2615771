/*
 * Validates the field specifications query using only the shared contract code rules.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

internal sealed class GetFieldSpecificationsQueryValidator : AbstractValidator<GetFieldSpecificationsQuery>
{
    public GetFieldSpecificationsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every included rule run and report its own failure.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);
    }
}
