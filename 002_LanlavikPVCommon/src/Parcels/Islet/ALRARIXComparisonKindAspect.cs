using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>The domain aspect of a kind of comparison of an islet with its ALRARIX declaration (PV.ALRARIXComparisonKind_Aspect).</summary>
    public class ALRARIXComparisonKindAspect
    {
        public ALRARIXComparisonKind ALRARIXComparisonKindId { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
