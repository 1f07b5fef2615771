/*
 * Extends FilterBase with a name, one or several national ids, the phyto use source, and a switch
 * to skip updating the domain's phyto uses.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>Filter of the targets (bio-aggressors).</summary>
    public class TargetFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public string Name { get; set; }

        public Guid? NationalId { get; set; }

        public List<Guid> NationalIds { get; set; }

        public bool SkipDomainPhytoUsesUpdate { get; set; }

        public Lanlavik.PV.Common.Supply.Phyto.PhytoUseSource PhytoUseSource { get; set; }
    }
}
