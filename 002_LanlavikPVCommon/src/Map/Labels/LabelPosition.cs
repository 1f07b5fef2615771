using System;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>Where the label of a map object is drawn: its anchor and its base point.</summary>
    public class LabelPosition
    {
        public LabelPosition()
        {
        }

        /// <summary>The position the map gives a label, kept for a map object of a sheet's settings.</summary>
        public LabelPosition(Lanlavik.IC.Core.LabelPosition position, Guid mapObjectId, Guid mapSheetSettingsId)
        {
            Anchor = position?.Anchor ?? default;
            Base = position?.Base ?? default;
            MapObjectId = mapObjectId;
            MapSheetSettingsId = mapSheetSettingsId;
        }

        public Point2d Anchor { get; set; }

        public Point2d Base { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid MapSheetSettingsId { get; set; }
    }
}
