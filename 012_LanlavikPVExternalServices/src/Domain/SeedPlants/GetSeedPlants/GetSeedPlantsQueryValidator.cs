/*
 * Validates seed-plant queries, combining the shared contract-code rules with checks on the
 * optional start date and the domain id.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.SeedPlants;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Domain.SeedPlants.GetSeedPlants;

public class GetSeedPlantsQueryValidator : AbstractValidator<GetSeedPlantsQuery>
{
    public GetSeedPlantsQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue keeps evaluating after a failure, so a bad FromDateTime together with DomainId
        // 0 yields two errors.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(contractCodeValidator);
        
        // Null or empty passes; only supplied text must convert.
        RuleFor(x => x.FromDateTime).Must(dateString =>
            string.IsNullOrEmpty(dateString) || DateConverter.TryConvertFromDateTime(dateString, out DateTime? _))
            .WithResultError(Error.Validation("FromDateTime", "Invalid format for 'FromDateTime' parameter. See the documentation for the expected format."));

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
