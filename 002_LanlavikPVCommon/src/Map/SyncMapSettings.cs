using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The map settings one synchronisation sends in one bundle: the map categories and sheet settings of the client
    /// (the company, no third) and of the user (the current third).
    /// </summary>
    public class SyncMapSettings
    {
        public List<MapCategory> MapCategoriesClient { get; set; }

        public List<MapCategory> MapCategoriesUser { get; set; }

        public List<MapSheetSettings> MapSheetSettingsClient { get; set; }

        public List<MapSheetSettings> MapSheetSettingsUser { get; set; }
    }
}
