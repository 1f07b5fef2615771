using System.Collections.Generic;

namespace Lanlavik.PV.Common.Advice
{
    public class AdviceCollection : List<Advice>
    {
        public AdviceCollection()
        {
        }

        public AdviceCollection(IEnumerable<Advice> advices)
        : base(advices)
        {
        }
    }
}
