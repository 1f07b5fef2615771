/*
 * Validates the harvest-product list query. It applies the shared contract-code rules plus a
 * positive DomainId check.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts
{
    public class GetHarvestProductsQueryValidator : AbstractValidator<GetHarvestProductsQuery>
    {
        public GetHarvestProductsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
        {
            // Continue lets both the contract-code rules and the DomainId rule run, so all of
            // their failures are reported together.
            ClassLevelCascadeMode = CascadeMode.Continue;
            // This cast works because of IValidator's contravariance, as long as the query
            // implements IHaveContractCode.
            Include((IValidator<GetHarvestProductsQuery>)contractCodeValidator);

            // A DomainId of 0 or less fails; 1 or more passes.
            RuleFor(x => x.DomainId)
                .GreaterThan(0)
                .WithResultError(Error.Validation("DomainId is required and must be greater than 0.", "A validation error has occured."));
        }
    }
}
