using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupThirdUserFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public UserRoleKinds UserRoleKind { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public Guid UserRoleId { get; set; }

        public bool RespectThreshold { get; set; }

        /// <summary>The thirds users are attached to (only their users are shown).</summary>
        public List<Guid> AttachedThirdIds { get; set; }
    }
}
