using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Plot settings of a domain or a user (table PV.PlotSettings): whether undersown and secondary crops, the
    /// untreated zones and the spreading-prohibited areas (overall and by effluent) are managed (1 = managed, 0 = not).</summary>
    public class PlotSettings : SettingsBase
    {
        public Guid PlotId { get; set; }

        public Guid ThirdId { get; set; }

        public short IsSPEManaged { get; set; }

        public short IsSPEManureManaged { get; set; }

        public short IsSPELiquidManureManaged { get; set; }

        public short IsSPEOtherManaged { get; set; }

        /// <summary>The crop-protection advice tools configured; none means no tool.</summary>
        public List<OADPhytoKind> OADPhytoKinds { get; set; } = new List<OADPhytoKind>();

        public short IsUndersownCropsManaged { get; set; }

        public short IsSecondaryCropsManaged { get; set; }

        public short IsZNTManaged { get; set; }

        public bool IsDairyCowsGrazingPressureManaged { get; set; }

        /// <summary>Whether the traceability edition is sent to the SFTP server.</summary>
        public bool IsSendOnSFTPTracabilityEdition { get; set; }

        /// <summary>The user part (soil analysis thresholds), loaded with the plot settings.</summary>
        public PlotUserSettings PlotUserSettings { get; set; }
    }
}
