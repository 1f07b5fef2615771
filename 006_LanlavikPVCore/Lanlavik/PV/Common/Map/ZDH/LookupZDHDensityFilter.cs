using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>Filter of the hedge zone densities.</summary>
    public class LookupZDHDensityFilter : LookupFilterBase<int>
    {
    }
}
