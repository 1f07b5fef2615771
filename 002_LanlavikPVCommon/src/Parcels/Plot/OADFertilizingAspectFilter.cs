using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the fertilizing advice tool aspects (their synchronisation).</summary>
    public class OADFertilizingAspectFilter : FilterBase
    {
    }
}
