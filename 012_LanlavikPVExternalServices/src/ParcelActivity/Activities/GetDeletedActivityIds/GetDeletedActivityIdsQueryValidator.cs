/*
 * Validates a deleted-activity-ids query with the shared contract-code rules, a DomainId above
 * zero, and a FromDateTime that passes the shared UTC rule.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

internal sealed class GetDeletedActivityIdsQueryValidator : AbstractValidator<GetDeletedActivityIdsQuery>
{
    public GetDeletedActivityIdsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue runs every rule, so all failures are reported together.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);

        // A DomainId of 0 or -1 fails with the Required validation error.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(GetDeletedActivityIdsErrors.InvalidDomainId());

        RuleFor(x => x.FromDateTime)
            .IsUTCFormat()
            .WithErrorCode(nameof(GetDeletedActivityIdsQuery.FromDateTime));
    }
}
