using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>The composition of a phyto product.</summary>
    public class PhytoCompositionCollection : List<PhytoComposition>
    {
        public PhytoCompositionCollection()
        {
        }

        /// <summary>A collection holding the items given.</summary>
        public PhytoCompositionCollection(IEnumerable<PhytoComposition> items)
            : base(items)
        {
        }
    }
}
