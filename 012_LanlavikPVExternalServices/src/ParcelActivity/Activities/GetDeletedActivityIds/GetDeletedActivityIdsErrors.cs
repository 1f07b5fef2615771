/*
 * Errors for deleted-activity-ids queries: a DomainId validation error used by the validator, and
 * a Forbidden error coded "Consent.DomainId.Forbidden" that the strategy returns when consent
 * excludes the domain.
 */
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds;

public static class GetDeletedActivityIdsErrors
{
    public static Error InvalidDomainId() =>
        Error.Validation(nameof(GetDeletedActivityIdsQuery.DomainId), "Required");

    public static Error ForbiddenDomainId() =>
        Error.Forbidden(
            $"Consent.{nameof(GetDeletedActivityIdsQuery.DomainId)}.Forbidden",
            $"The {nameof(GetDeletedActivityIdsQuery.DomainId)} is not allowed."
        );
}
