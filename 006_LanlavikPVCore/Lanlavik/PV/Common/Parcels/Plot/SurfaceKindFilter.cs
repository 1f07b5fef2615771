using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the surface kinds (the loading reads only its info levels and sync filter).</summary>
    public class SurfaceKindFilter : FilterBase
    {
    }
}
