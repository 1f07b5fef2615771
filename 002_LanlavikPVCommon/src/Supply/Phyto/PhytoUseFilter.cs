using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Filter of the uses of phytos.</summary>
    public class PhytoUseFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public PhytoUseSource PhytoUseSource { get; set; }

        public List<Guid> PhytoIds { get; set; }

        public bool IsLockedOnly { get; set; }

        /// <summary>The data domain of the context is used to read the uses.</summary>
        public bool UseDataDomainContext { get; set; }

        public List<Guid> IdsToLoad { get; set; }

        public bool HaveIdsToLoad => IdsToLoad != null && IdsToLoad.Count > 0;
    }
}
