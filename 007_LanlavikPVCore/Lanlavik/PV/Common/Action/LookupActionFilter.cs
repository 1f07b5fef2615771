using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Filter of the action lookup: the actions to load.</summary>
    public class LookupActionFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
