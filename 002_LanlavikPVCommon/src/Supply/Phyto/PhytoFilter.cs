using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Filter of the phytos.</summary>
    public class PhytoFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public PhytoInfoLevels PhytoInfoLevels { get; set; }

        public PhytoFilterSettings PhytoFilterSettings { get; set; }

        /// <summary>National (referential) id of the phyto asked for.</summary>
        public System.Guid? NationalSupplyId { get; set; }

        public List<System.Guid> NationalSupplyIds { get; set; }

        public string Name { get; set; }

        /// <summary>The lock state of the phytos asked for (the lock of the product being saved); null for any.</summary>
        public short? IsLocked { get; set; }
    }
}
