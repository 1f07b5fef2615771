namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>Base of the business filters: the default filter settings, the levels of information loaded and the synchronisation filter.</summary>
    public class FilterBase
    {
        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        public FilterInfoLevels FilterInfoLevels { get; set; }

        public SyncFilter SyncFilter { get; set; }
    }
}
