using System;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>The position of a map object's label in a user's sheet settings, as the devices synchronise it.</summary>
    public class SyncLabelPosition : LabelPosition
    {
        public Guid MapObjectId { get; set; }

        public Guid MapSheetSettingsId { get; set; }

        public Guid MapCategorySheetId { get; set; }

        public Guid? ThirdId { get; set; }
    }
}
