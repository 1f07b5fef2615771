/*
 * Checks a deleted-field-ids query against three rules. It includes the shared contract code
 * rules, requires a DomainId above zero and requires FromDateTime to be in UTC format.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds;

internal sealed class GetDeletedFieldIdsQueryValidator : AbstractValidator<GetDeletedFieldIdsQuery>
{
    public GetDeletedFieldIdsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run, so all failures are reported together rather than only the
        // first.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        // For example, a DomainId of 0 or -3 fails and reports the InvalidDomainId error.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(GetDeletedFieldIdsErrors.InvalidDomainId());

        RuleFor(x => x.FromDateTime)
            .IsUTCFormat()
            .WithErrorCode(nameof(GetDeletedFieldIdsQuery.FromDateTime));
    }
}
