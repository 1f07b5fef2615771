// Stand-in for the maker's framework class Lanlavik.Data.BusinessViolationCollection: the violations of a business result.
using System.Collections.Generic;

namespace Lanlavik.Data
{
    public class BusinessViolationCollection : List<BusinessViolation>
    {
        public void Add(int code, BusinessViolationLevel level, string message) => Add(new BusinessViolation(code, message, level));
    }
}
