// Stand-in for the maker's framework class Lanlavik.Data.Internal.BusinessViolation: one violation of a business call.
using System.Collections.Generic;

namespace Lanlavik.Data.Internal
{
    public class BusinessViolation
    {
        public BusinessViolation(int code, string message, BusinessViolationLevel level)
            : this(code, level, ResourceTypes.None, message)
        {
        }

        public BusinessViolation(int errorKind, BusinessViolationLevel level, ResourceTypes resourceType, string message)
        {
            ErrorKind = errorKind;
            Level = level;
            ResourceType = resourceType;
            Message = message;
            EntityRefKey = new Dictionary<string, object>();
        }

        public int ErrorKind { get; }

        public int Code => ErrorKind;

        public string Message { get; }

        public BusinessViolationLevel Level { get; }

        public ResourceTypes ResourceType { get; }

        /// <summary>Key values of the entity the violation is set on (property name to value).</summary>
        public Dictionary<string, object> EntityRefKey { get; }

        public override string ToString() => $"{ErrorKind}: {Message}";
    }
}
