using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Filter of the aspects (the look of the crops, plots... on the map) the screens load: by their ids, at the
    /// level asked for.</summary>
    public class LookupAspectFilter : LookupFilterBase<Guid>
    {
    }
}
