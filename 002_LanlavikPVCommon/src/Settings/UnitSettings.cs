using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Unit settings: among them the surface unit and decimals per plot kind.</summary>
    public class UnitSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public Guid DistanceUnitId { get; set; }

        public Guid SprayVolumeUnitId { get; set; }

        /// <summary>Unit of the thousand-grain weight.</summary>
        public Guid PMGUnitId { get; set; }

        public Guid SowingDensityUnitId { get; set; }

        public List<PlotKindSurfaceUnit> PlotKindSurfaceUnitCollection { get; set; } = new List<PlotKindSurfaceUnit>();

        /// <summary>A copy of the settings sharing their values (the unit settings screen edits a copy whose list of
        /// plot kinds it replaces).</summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
