using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Claim
{
    /// <summary>Filter of the claims.</summary>
    public class ClaimFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
