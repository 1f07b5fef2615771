/*
 * A List<CompanyLabor> with an empty constructor and one that copies the given labors in their
 * order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>A list of company labors.</summary>
    public class CompanyLaborCollection : List<CompanyLabor>
    {
        public CompanyLaborCollection()
        {
        }

        public CompanyLaborCollection(IEnumerable<CompanyLabor> companyLabors)
            : base(companyLabors)
        {
        }
    }
}
