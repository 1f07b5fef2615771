using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The domain aspect of a spreading ability (PV.SpreadingAbility_Aspect).</summary>
    public class SpreadingAbilityAspect
    {
        public SpreadingAbilities Id { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
