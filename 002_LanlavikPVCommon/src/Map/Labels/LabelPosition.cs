using System;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>Where the label of a map object is drawn: its anchor and its base point.</summary>
    public class LabelPosition
    {
        public Point2d Anchor { get; set; }

        public Point2d Base { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid MapSheetSettingsId { get; set; }
    }
}
