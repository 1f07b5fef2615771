/*
 * Validates the regeneration command with two rules over the whole request, each reporting its own
 * validation code. Rule 0002 requires a data consumption mode when a user is regenerated or
 * information is sent. Rule 0001 forbids regenerating a user in Owner mode.
 */
using FluentValidation;
using Lanlavik.PV.GeofoliaConsent.Business.Partners.RegenerateTechnicalInformation;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.GeofoliaConsent.Business.Partners.RegeneratetechnicalInformation;

internal class RegenerateTechnicalInformationCommandValidator : AbstractValidator<RegenerateTechnicalInformationCommand>
{
    public RegenerateTechnicalInformationCommandValidator()
    {
        // For example, RegenerateUser true with a null mode fails here, while SendInformation
        // false and RegenerateUser false pass even without a mode.
        RuleFor(x => x)
            .MustNot(request => !request.DataConsumptionModeCode.HasValue && (request.RegenerateUser || request.SendInformation))
            .WithResultError(Error.Validation("0002", "A validation error has occured."));

        // Regenerating a user is refused when the mode is Owner.
        RuleFor(x => x)
            .MustNot(request => request.RegenerateUser && request.DataConsumptionModeCode == DataConsumptionModes.Owner)
            .WithResultError(Error.Validation("0001", "A validation error has occured."));
    }
}
