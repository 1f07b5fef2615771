using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Claim
{
    /// <summary>Filter of the claims.</summary>
    public class ClaimFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public bool RespectThreshold { get; set; }
    }
}
