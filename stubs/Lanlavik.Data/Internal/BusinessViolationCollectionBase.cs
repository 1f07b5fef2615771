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

        /// <summary>Adds a violation of that kind and level with its message (a resource key).</summary>
        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, string message)
        {
            BusinessViolation violation = CreateViolation(errorKind, level, ResourceTypes.None, message);
            Add(violation);
            return violation;
        }

        /// <summary>The violation the Add methods add; the property collections set their property on it.</summary>
        protected virtual BusinessViolation CreateViolation(int errorKind, BusinessViolationLevel level, ResourceTypes resourceType, string message)
        {
            return new BusinessViolation(errorKind, level, resourceType, message);
        }
    }
}
