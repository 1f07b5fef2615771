/*
 * Builds the error values for the equipment list read: a malformed Sort parameter, a DomainId that
 * is not above zero, and the forbidden-consent error shared with the single equipment read.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments;

internal static class GetEquipmentsErrors
{
    public static Error InvalidSort() => Error.Validation(
        code: "Sort",
        description: "Invalid format for 'Sort' parameter. See the documentation for the expected format.");

    public static Error InvalidDomainId() => Error.Validation(
        code: "DomainId",
        description: "DomainId must be greater than 0.");

    public static Error ForbiddenConsent() => GetEquipmentsConsentRules.ForbiddenConsent();
}
