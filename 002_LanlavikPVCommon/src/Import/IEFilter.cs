using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>The filter the import and export parameters are loaded, synchronised and saved with (the common filter's levels, ids and defaults).</summary>
    public class IEFilter : FilterBase
    {
    }
}
