using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Spreading settings of a farm (PV.SPESettings) of one kind: the exclusion distances by object kind and effluent
    /// kind (PV.ExclusionParameter, handled with a distance or simply excluded or not), the exclusions by spreading
    /// ability (PV.ExclusionAbilityParameter), and whether the SNA are taken into account.
    /// </summary>
    public class SpeSettings
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public SPESettingsKind SPESettingsKind { get; set; }

        public bool IsSNATakenAccount { get; set; }

        public List<ExclusionParameterDistance> DistanceHandled { get; set; }

        public List<ExclusionParameterExcluded> DistanceUnhandled { get; set; }

        public List<ExclusionAbilityParameter> AbilityExclusion { get; set; }
    }
}
