using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a protection kind (PV.ProtectionKind_Aspect).</summary>
    public class ProtectionKindAspect
    {
        public ProtectionKind ProtectionKind { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
