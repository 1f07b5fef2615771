/*
 * A List<FarmBenefit> whose copying constructor turns a null sequence into an empty list instead
 * of throwing.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class FarmBenefitCollection : List<FarmBenefit>
    {
        public FarmBenefitCollection()
        {
        }

        public FarmBenefitCollection(IEnumerable<FarmBenefit> farmBenefits)
            : base(farmBenefits ?? new List<FarmBenefit>())
        {
        }
    }
}
