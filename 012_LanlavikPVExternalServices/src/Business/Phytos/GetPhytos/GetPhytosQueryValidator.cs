/*
 * Validates a phytos query. The contract code rules come from the injected validator, FromDateTime
 * may be empty or else must convert, and DomainId must be above zero.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Business.Phytos.GetPhytos;

public sealed class GetPhytosQueryValidator : AbstractValidator<GetPhytosQuery>
{
    public GetPhytosQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue lets every rule run and report its error, so one response can list all
        // failures.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.FromDateTime)
            .Must(dateString => string.IsNullOrEmpty(dateString) || DateConverter.TryConvertFromDateTime(dateString, out var _))
            .WithResultError(Error.Validation("FromDateTime", "Invalid format for 'FromDateTime' parameter. See the documentation for the expected format."));
        
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));
    }
}
