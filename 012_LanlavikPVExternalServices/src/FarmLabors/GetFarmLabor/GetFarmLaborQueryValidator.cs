/*
 * Declares the rules a farm-labor lookup query must pass before the handler uses it. The shared
 * contract-code rules are merged in alongside checks on Id, DomainId and UserId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabor
{
    public class GetFarmLaborQueryValidator : AbstractValidator<GetFarmLaborQuery>
    {
        public GetFarmLaborQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
        {
            // Continue keeps evaluating after a failed rule, so one query can report several
            // errors at once.
            ClassLevelCascadeMode = CascadeMode.Continue;

            Include(contractCodeValidator);
            _ = RuleFor(x => x.Id)
                .NotEmpty()
                .WithResultError(Error.Validation("Id", "Required"));
            // Zero or a negative DomainId fails, and it is reported with the same "Required" code
            // as a missing value.
            _ = RuleFor(x => x.DomainId)
                .GreaterThan(0)
                .WithResultError(Error.Validation("DomainId", "Required"));
            _ = RuleFor(x => x.UserId)
                .NotEmpty()
                .WithResultError(Error.Validation("UserId", "Required"));
        }
    }
}
