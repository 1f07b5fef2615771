using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Parcel
{
    public static class PACNumberCalculator
    {
        /// <summary>
        /// Returns the smallest positive number not yet used, ignoring nulls. A null or empty input
        /// gives 1. For example, {1,2,4} gives 3, {2,3} gives 1 and {1,2,3} gives 4.
        /// </summary>
        public static int PACNumberCalculate(IEnumerable<int?> pACNumbers)
        {
            if (pACNumbers.IsNotNullOrEmpty())
            {
                // The query is sorted ascending and materialized so ElementAt and Count in the
                // loop don't re-run it on every pass.
                pACNumbers = pACNumbers.OrderBy(x => x).Where(x=>x != null).ToList();
                for (int i = 0; i <= pACNumbers.Count() - 1; i++)
                {                    
                    var number = i + 1;
                    if (number != pACNumbers.ElementAt(i))
                    {
                        return number;
                    }
                }
                return pACNumbers.Count() + 1;
            }
            return 1;
        }
    }
}
