using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The domain aspect of a cultural practice (PV.CulturalPractice_Aspect).</summary>
    public class CulturalPracticeAspect
    {
        public int CulturalPracticeId { get; set; }

        /// <summary>How the objects of this kind are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
