using FluentValidation;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.GeofoliaConsent.Web;

/// <summary>
/// The mode code must name a known mode; the rules between the mode and the user id are the
/// service's (PartnerUserValidator).
/// </summary>
public sealed class InputPostTechnicalInformationsParamsValidator : AbstractValidator<InputPostTechnicalInformationsParams>
{
    public InputPostTechnicalInformationsParamsValidator()
    {
        RuleFor(item => item.DataConsumptionModeCode)
            .Must(code => code.ToDataConsumptionModes() != DataConsumptionModes.Undefined)
            .WithResultError(Error.Validation("DataConsumptionModeCode", "The dataConsumptionModeCode must be \"OWNER\" or \"THIRD-PARTY\"."));
    }
}
