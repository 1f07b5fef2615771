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
    }
}
