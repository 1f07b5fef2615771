using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Filter of the harvest movements of actions: by ids, actions, harvests, supports (each null for no restriction).</summary>
    public class HarvestMovementFilter : FilterBase
    {
        public List<Guid> IdsToLoad { get; set; }

        public List<Guid> ActionIds { get; set; }

        public List<Guid> HarvestIds { get; set; }

        public List<Guid> SupportIds { get; set; }
    }
}
