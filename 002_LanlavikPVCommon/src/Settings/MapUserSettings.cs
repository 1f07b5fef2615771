using System;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Map settings of a user (PV.MapUserSettings): which map tools show (zoom bar, compass, scale bar, grid and its
    /// size), how vertices, labels and traces are displayed, whether a copy goes to the destination sheet, and the
    /// software rendering.
    /// </summary>
    public class MapUserSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public short IsZoomBarVisible { get; set; }

        public short IsCompassVisible { get; set; }

        public short IsScaleBarVisible { get; set; }

        public short IsGridVisible { get; set; }

        public double GridSize { get; set; }

        public short IsPointVisible { get; set; }

        public DisplayPointKind PointKind { get; set; }

        public short IsLabelVisible { get; set; }

        public DisplayLabelKind LabelKind { get; set; }

        public bool IsTraceVisible { get; set; }

        public DisplayTraceKind DisplayTraceKind { get; set; }

        public bool CopyToDestinationSheetActivated { get; set; }

        public bool SoftRender { get; set; }

        public LabelGeometriesKind LabelGeometriesVisibility { get; set; }
    }
}
