// Stand-in for the maker's framework class Lanlavik.Data.Internal.BusinessViolationCollectionBase: the list under the
// violation collections.
using System.Collections.Generic;

namespace Lanlavik.Data.Internal
{
    public class BusinessViolationCollectionBase : List<BusinessViolation>
    {
        public BusinessViolationCollectionBase()
        {
        }

        public BusinessViolationCollectionBase(IEnumerable<BusinessViolation> violations) : base(violations)
        {
        }

        /// <summary>The property the violations are set on, when the collection is that of a property.</summary>
        public string PropertyName { get; set; }

        /// <summary>Adds an error with no message of its own (its error kind tells it).</summary>
        public BusinessViolation Add(int errorKind)
        {
            return Add(errorKind, BusinessViolationLevel.Error);
        }

        /// <summary>Adds an error whose message is the resource of <paramref name="messageCode"/>.</summary>
        public BusinessViolation Add(int errorKind, string messageCode)
        {
            return Add(errorKind, BusinessViolationLevel.Error, ResourceTypes.None, messageCode);
        }

        /// <summary>Adds a violation with no message of its own (its error kind tells it).</summary>
        public BusinessViolation Add(int errorKind, BusinessViolationLevel level)
        {
            return Add(errorKind, level, ResourceTypes.None, null);
        }

        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, string messageCode)
        {
            return Add(errorKind, level, ResourceTypes.None, messageCode);
        }

        /// <summary>Adds a violation whose <paramref name="args"/> fill the {0}, {1}... of the message when it is shown.</summary>
        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, string message, params object[] args)
        {
            BusinessViolation violation = Add(errorKind, level, ResourceTypes.None, message);
            violation.MessageArgs = args ?? System.Array.Empty<object>();
            return violation;
        }

        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, ResourceTypes resourceType, string message)
        {
            BusinessViolation violation = new BusinessViolation(errorKind, level, resourceType, message) { PropertyName = PropertyName };
            Add(violation);
            return violation;
        }
    }
}
