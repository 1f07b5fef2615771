// Stand-in for the maker's framework method Lanlavik.Data.BusinessViolationCollection.Add(errorKind, level, resource type,
// message key, arguments): adds a violation whose message is the key's text with the arguments applied.
using Lanlavik.Data.Internal;

namespace Lanlavik.Data
{
    public static class BusinessViolationFormatExtensions
    {
        public static BusinessViolation Add(this BusinessViolationCollection violations, int errorKind, BusinessViolationLevel level,
                                            ResourceTypes resourceType, string messageKey, params object[] args)
        {
            BusinessViolation violation = violations.Add(errorKind, level, resourceType, ApplicationResources.Instance.GetString(messageKey, args));
            violation.Arguments = args;
            return violation;
        }
    }
}
