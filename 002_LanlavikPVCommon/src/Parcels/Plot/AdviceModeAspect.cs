using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of an advice mode (PV.AdviceMode_Aspect).</summary>
    public class AdviceModeAspect
    {
        public AdviceModeKind AdviceMode { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
