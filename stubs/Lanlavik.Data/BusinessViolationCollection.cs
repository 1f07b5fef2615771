// Stand-in for the maker's framework class Lanlavik.Data.BusinessViolationCollection: the violations of a result, an entity or a property.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.Internal;

namespace Lanlavik.Data
{
    public class BusinessViolationCollection : List<BusinessViolation>
    {
        public BusinessViolationCollection()
        {
        }

        public BusinessViolationCollection(IEnumerable<BusinessViolation> violations)
            : base(violations)
        {
        }

        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, string message)
        {
            return Add(errorKind, level, ResourceTypes.None, message);
        }

        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, ResourceTypes resourceType, string message)
        {
            BusinessViolation violation = new BusinessViolation(errorKind, level, resourceType, message);
            Add(violation);
            return violation;
        }

        public BusinessViolationCollection Errors() => new BusinessViolationCollection(this.Where(v => v.Level != BusinessViolationLevel.Warning));

        public BusinessViolationCollection Warnings() => new BusinessViolationCollection(this.Where(v => v.Level == BusinessViolationLevel.Warning));
    }
}
