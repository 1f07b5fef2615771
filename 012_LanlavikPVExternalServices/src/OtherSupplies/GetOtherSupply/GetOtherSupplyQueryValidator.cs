/*
 * Checks a single-other-supply query: contract-code rules come from the injected validator,
 * DomainId must be positive and OtherSupplyId must not be empty.
 */
using FluentValidation;

using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.OtherSupplies;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply
{
    /// <summary>
    /// Validates <see cref="GetOtherSupplyQuery"/> rules.
    /// </summary>
    public class GetOtherSupplyQueryValidator : AbstractValidator<GetOtherSupplyQuery>
    {
        public GetOtherSupplyQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
        {
            // Continue lets every rule run after a failure, so a query with a bad domain and an
            // empty id reports both errors at once.
            ClassLevelCascadeMode = CascadeMode.Continue;

            Include(contractCodeValidator);

            // Zero or a negative DomainId fails with the "Required" error.
            RuleFor(x => x.DomainId)
                .GreaterThan(0)
                .WithResultError(Error.Validation("DomainId", "Required"));

            RuleFor(x => x.OtherSupplyId)
                .NotEmpty()
                .WithResultError(Error.Validation("OtherSupplyId", "Must not be empty"));
        }
    }
}
