using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a grassing kind (PV.GrassingKind_Aspect).</summary>
    public class GrassingKindAspect
    {
        public GrassingKind GrassingKind { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
