/*
 * Validates the single-harvest-product query. It reuses the shared contract-code validator and
 * adds checks on DomainId and HarvestProductId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProduct
{
    public class GetHarvestProductQueryValidator : AbstractValidator<GetHarvestProductQuery>
    {
        public GetHarvestProductQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
        {
            // With Continue, every rule runs even after one fails, so a single response can report
            // all failures together.
            ClassLevelCascadeMode = CascadeMode.Continue;
            // The cast relies on the query implementing IHaveContractCode. IValidator's input type
            // is contravariant, so the contract-code rules apply to this query.
            Include((IValidator<GetHarvestProductQuery>)contractCodeValidator);

            // For example, a DomainId of 0 or -3 fails this rule, while 5 passes.
            RuleFor(x => x.DomainId)
                .GreaterThan(0)
                .WithResultError(Error.Validation("DomainId is required and must be greater than 0.", "A validation error has occured."));

            RuleFor(x => x.HarvestProductId)
                .NotEmpty()
                .WithResultError(Error.Validation("HarvestProductId", "Must not be empty."));
        }
    }
}
