using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>Filter of the domain farming kind aspects (their synchronisation).</summary>
    public class FarmingKindAspectFilter : FilterBase
    {
    }
}
