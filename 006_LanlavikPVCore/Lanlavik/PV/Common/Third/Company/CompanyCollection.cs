/*
 * A List<Company> with an empty constructor and one that copies the given items in their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>A list of Company.</summary>
    public class CompanyCollection : List<Company>
    {
        public CompanyCollection()
        {
        }

        public CompanyCollection(IEnumerable<Company> items)
            : base(items)
        {
        }
    }
}
