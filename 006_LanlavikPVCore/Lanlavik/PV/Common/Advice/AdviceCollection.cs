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

        /// <summary>A collection of the given advices (the grassland calculator saves its advice alone so).</summary>
        public AdviceCollection(params Advice[] advices)
        : base(advices)
        {
        }
    }
}
