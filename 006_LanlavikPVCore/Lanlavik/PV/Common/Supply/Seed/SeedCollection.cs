/*
 * A List<Seed> with an empty and a copying constructor and no other members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Seed
{
    public class SeedCollection : List<Seed>
    {
        public SeedCollection()
        {
        }

        public SeedCollection(IEnumerable<Seed> seeds)
        : base(seeds)
        {
        }
    }
}
