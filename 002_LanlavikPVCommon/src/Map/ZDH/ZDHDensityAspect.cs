using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>The domain aspect of a ZDH density (PV.ZDHDensity_Aspect).</summary>
    public class ZDHDensityAspect
    {
        public int ZDHDensityId { get; set; }

        /// <summary>How the objects of this kind are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
