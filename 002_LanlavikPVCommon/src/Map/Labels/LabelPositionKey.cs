using System;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>The key of a label position: the map object and the sheet settings.</summary>
    public class LabelPositionKey
    {
        public Guid MapObjectId { get; set; }

        public Guid MapSheetSettingsId { get; set; }
    }
}
