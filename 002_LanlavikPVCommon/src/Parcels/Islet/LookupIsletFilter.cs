using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Filter of the islets.</summary>
    public class LookupIsletFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
