using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a kind of specific area (PV.SpecificAreaKind_Aspect).</summary>
    public class SpecificAreaKindAspect
    {
        public SpecificAreaKind SpecificAreaKind { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
