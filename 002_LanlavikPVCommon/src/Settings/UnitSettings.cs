using System;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Unit settings: among them the surface unit and decimals per plot kind.</summary>
    public class UnitSettings : SettingsBase
    {
        public PlotKindSurfaceUnitCollection PlotKindSurfaceUnitCollection { get; set; } = new PlotKindSurfaceUnitCollection();

        public Guid SprayVolumeUnitId { get; set; }
    }
}
