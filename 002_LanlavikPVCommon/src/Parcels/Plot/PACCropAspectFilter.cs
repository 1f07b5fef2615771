using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the PAC crop aspects (their synchronisation).</summary>
    public class PACCropAspectFilter : FilterBase
    {
    }
}
