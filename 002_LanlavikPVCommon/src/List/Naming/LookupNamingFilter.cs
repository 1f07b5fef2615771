using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Naming
{
    /// <summary>Filter of the naming lookup.</summary>
    public class LookupNamingFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
