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

        public BusinessViolation(int errorKind, BusinessViolationLevel level, string message)
            : this(errorKind, level, ResourceTypes.None, message)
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

        /// <summary>A violation set on a property of an entity: the entity's key values (none when null) and the property's name.</summary>
        public BusinessViolation(int errorKind, string message, Dictionary<string, object> entityRefKey, string propertyName, BusinessViolationLevel level)
            : this(errorKind, level, ResourceTypes.None, message)
        {
            PropertyName = propertyName;
            if (entityRefKey != null)
            {
                foreach (KeyValuePair<string, object> key in entityRefKey)
                {
                    EntityRefKey[key.Key] = key.Value;
                }
            }
        }

        /// <summary>A violation made from the parts of another (to set it on another property): its resource keys (the
        /// first is the message), the entity's key values, the property's name, its level, resource type and message values.</summary>
        public BusinessViolation(int errorKind, string[] idResource, Dictionary<string, object> entityRefKey, string propertyName, BusinessViolationLevel level, ResourceTypes resourceType, object[] arguments)
            : this(errorKind, idResource != null && idResource.Length > 0 ? idResource[0] : null, entityRefKey, propertyName, level)
        {
            ResourceType = resourceType;
            Arguments = arguments;
        }

        public int ErrorKind { get; }

        /// <summary>The property the violation is set on; null for a violation of an entity or of the result.</summary>
        public string PropertyName { get; set; }

        public int Code => ErrorKind;

        public string Message { get; set; }

        /// <summary>The resource keys of the message (the message itself when it is a key).</summary>
        public string[] IdResource => new[] { Message };

        /// <summary>Values to format into the message, if any.</summary>
        public object[] Arguments { get; set; }

        public BusinessViolationLevel Level { get; }

        public ResourceTypes ResourceType { get; }

        /// <summary>Values that fill the {0}, {1}... of the message once it is read from its resource.</summary>
        public object[] MessageArgs { get; set; } = System.Array.Empty<object>();

        /// <summary>Key values of the entity the violation is set on (property name to value).</summary>
        public Dictionary<string, object> EntityRefKey { get; }

        public override string ToString() => $"{ErrorKind}: {Message}";
    }
}
