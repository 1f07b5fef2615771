/*
 * Validates a partner user's data consumption mode and userId: the mode must be Owner or
 * ThirdParty, Owner needs a userId and ThirdParty forbids one. The userId rules report coded
 * validation errors through WithResultError.
 */
using FluentValidation;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.GeofoliaConsent;

public class PartnerUserValidator : AbstractValidator<PartnerUser>
{
    public PartnerUserValidator()
    {
        // Any mode other than Owner or ThirdParty fails here, and neither UserId rule below then
        // applies.
        RuleFor(item => item.DataConsumptionModes)
            .Must(x => x is DataConsumptionModes.Owner or DataConsumptionModes.ThirdParty);
        When(item => item.DataConsumptionModes == DataConsumptionModes.Owner, () =>
        {
            // NotEmpty fails on null as well as on an empty value, so a missing userId yields
            // error 0002.
            RuleFor(item => item.UserId)
                .NotEmpty()
                .WithResultError(Error.Validation("0002", $"The userId must be provided when the dataConsumptionModeCode is \"OWNER\"."));
        });

        When(item => item.DataConsumptionModes == DataConsumptionModes.ThirdParty, () =>
        {
            // Null() fails for any non-null userId, including an empty one that the Owner rule
            // would count as missing.
            RuleFor(item => item.UserId)
                .Null()
                .WithResultError(Error.Validation("0001", $"There cannot be a userId provided when the dataConsumptionModeCode is \"THIRD-PARTY\"."));
        });
    }
}
