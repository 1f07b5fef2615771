/*
 * Validates the query only through the included contract-code rules.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;

internal sealed class GetActivitiesQueryValidator
    : AbstractValidator<GetActivitiesQuery>
{
    public GetActivitiesQueryValidator(
        IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue runs every rule, so all failures are reported together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);
    }
}
