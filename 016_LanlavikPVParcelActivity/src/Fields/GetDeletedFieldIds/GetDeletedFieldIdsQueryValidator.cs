/*
 * Checks a deleted-field-ids query: DomainId positive, UserId non-empty, FromDateTime passing
 * IsUTCFormat, each failure tagged with its property's name as error code.
 */
using FluentValidation;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ParcelActivity.Fields.GetDeletedFieldIds
{
    internal sealed class GetDeletedFieldIdsQueryValidator : AbstractValidator<GetDeletedFieldIdsQuery>
    {
        public GetDeletedFieldIdsQueryValidator()
        {
            // Continue lets every rule run after a failure, so all faults are reported together.
            ClassLevelCascadeMode = CascadeMode.Continue;
            RuleFor(x => x.DomainId).GreaterThan(0).WithErrorCode("DomainId");
            RuleFor(x => x.UserId).NotEmpty().WithErrorCode("UserId");
            RuleFor(x => x.FromDateTime).IsUTCFormat().WithErrorCode("FromDateTime");
        }
    }
}
