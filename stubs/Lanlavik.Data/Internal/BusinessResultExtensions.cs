// Stand-in for the maker's framework extensions Lanlavik.Data.Internal.BusinessResultExtensions (AllErrors, AllWarnings).
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data.Internal
{
    public static class BusinessResultExtensions
    {
        /// <summary>The errors of the result, in the order they were added.</summary>
        public static List<BusinessViolation> AllErrors(this BusinessResult businessResult)
            => businessResult.Violations.Where(v => v.Level == BusinessViolationLevel.Error).ToList();

        /// <summary>The warnings of the result, in the order they were added.</summary>
        public static List<BusinessViolation> AllWarnings(this BusinessResult businessResult)
            => businessResult.Violations.Where(v => v.Level == BusinessViolationLevel.Warning).ToList();
    }
}
