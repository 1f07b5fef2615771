using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>The domain aspect of a farming kind (PV.FarmingKind_Aspect).</summary>
    public class FarmingKindAspect
    {
        public int FarmingKindId { get; set; }

        /// <summary>How the objects of this kind are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
