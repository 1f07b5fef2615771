/*
 * Validates the list query with the shared contract-code rules, a DomainId above zero and a
 * non-empty UserId, reporting each failure as a validation error.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.IncorporationModes.GetIncorporationModes
{
    public class GetIncorporationModesQueryValidator : AbstractValidator<GetIncorporationModesQuery>
    {
        public GetIncorporationModesQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
        {
            // With Continue, every rule runs, so all failing fields are reported together rather
            // than only the first.
            ClassLevelCascadeMode = CascadeMode.Continue;

            Include(contractCodeValidator);
            RuleFor(x => x.DomainId).GreaterThan(0).WithResultError(Error.Validation(nameof(GetIncorporationModesQuery.DomainId), "Required"));
            RuleFor(x => x.UserId).NotEmpty().WithResultError(Error.Validation(nameof(GetIncorporationModesQuery.UserId), "Required"));
        }
    }
}
