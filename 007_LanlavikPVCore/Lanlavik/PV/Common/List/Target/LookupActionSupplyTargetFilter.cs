using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupActionSupplyTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Lanlavik.Data.EntityKey>
    {
        public Guid PhytoId { get; set; }

        public List<Guid> CropIds { get; set; }
    }
}
