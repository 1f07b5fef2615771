/*
 * Defines the fertilizer query rules, combining the shared contract-code rules with checks on the
 * date and the domain.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ExternalServices.Domain.Fertilizers.GetFertilizers;

public class GetFertilizersQueryValidator : AbstractValidator<GetFertilizersQuery>
{
    public GetFertilizersQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue makes every rule run, so a single response can report all failures together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        // An empty or absent date is accepted; a date that is present must convert.
        RuleFor(x => x.FromDateTime)
            .Must(dateString => string.IsNullOrEmpty(dateString) || DateConverter.TryConvertFromDateTime(dateString, out _))
            .WithResultError(Error.Validation("FromDateTime", "Invalid format for 'FromDateTime' parameter. See the documentation for the expected format."));

        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
