/*
 * Grants field consent only when the filter lists the id; a null filter or a null id list gives
 * false.
 */
using System;
using System.Linq;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;

public static class GetFieldConsentRules
{
    public static bool HasConsent(this StrategyFilter filter, Guid fieldId)
    {
        return filter?.FieldIds?.Contains(fieldId) == true;
    }
}
