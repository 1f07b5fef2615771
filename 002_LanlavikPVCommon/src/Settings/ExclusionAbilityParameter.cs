using System;
using Lanlavik.PV.Common.Map.Spreading;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Whether land of a spreading ability is excluded for an effluent kind (PV.ExclusionAbilityParameter).</summary>
    public class ExclusionAbilityParameter
    {
        public Guid SpeKindId { get; set; }

        public SpreadingAbilities Ability { get; set; }

        public bool IsExcluded { get; set; }
    }
}
