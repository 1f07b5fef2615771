using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a kind of sensitive area (PV.SensitiveArea_Aspect).</summary>
    public class SensitiveAreaKindAspect
    {
        public SensitiveArea SensitiveArea { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
