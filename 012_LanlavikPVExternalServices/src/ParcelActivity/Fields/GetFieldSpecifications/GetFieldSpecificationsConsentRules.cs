/*
 * Grants consent only when the filter's FieldIds contains the field id, and returns false for a
 * null filter or a null set.
 */
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

public static class GetFieldSpecificationsConsentRules
{
    public static bool HasConsent(this StrategyFilter filter, Guid fieldId) => filter?.FieldIds?.Contains(fieldId) == true;
}
