/*
 * Builds the error values the single equipment read returns: validation errors for its two checked
 * inputs, a not-found error, and a forbidden-consent error.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment;

internal static class GetEquipmentErrors
{
    public static Error InvalidEquipmentId() => Error.Validation(
        code: "EquipmentId",
        description: "EquipmentId must be not empty.");

    public static Error InvalidDomainId() => Error.Validation(
        code: "DomainId",
        description: "DomainId must be greater than 0.");

    /// <summary>
    /// Delegates to the shared consent rules, so the single read and the list read report the same
    /// forbidden error.
    /// </summary>
    public static Error ForbiddenConsent() => GetEquipmentsConsentRules.ForbiddenConsent();

    /// <summary>
    /// Used when the adapter succeeds but none of its results has the requested id.
    /// </summary>
    public static Error EquipmentNotFound() => Error.NotFound(
        code: "EQUIPMENT_NOT_FOUND",
        description: "The requested equipment does not exist.");
}
