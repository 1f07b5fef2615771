using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>Base of the business filters: the default filter settings, the levels of information loaded and the synchronisation filter.</summary>
    public class FilterBase
    {
        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        public FilterInfoLevels FilterInfoLevels { get; set; }

        public SyncFilter SyncFilter { get; set; }

        /// <summary>Copies this filter's default settings, levels and synchronisation filter into the filter of a child
        /// entity (<see cref="CommonRule.CopyFilterBase{TFilterBase}"/>) and returns that filter.</summary>
        public TFilterBase CopyFilterBase<TFilterBase>(TFilterBase destinationFilterBase)
            where TFilterBase : FilterBase
        {
            return CommonRule.CopyFilterBase(this, destinationFilterBase);
        }

        /// <summary>Ids of the entities asked for.</summary>
        public System.Collections.Generic.HashSet<System.Guid> Ids { get; set; }

        /// <summary>What the map selection adds to the filter.</summary>
        public MapFilter MapFilter { get; set; }

        /// <summary>How much of the entities is read.</summary>
        public Lanlavik.PV.Common.LoadingLevel LoadingLevel { get; set; }

        /// <summary>Whole load or block by block.</summary>
        public Lanlavik.PV.Common.Loader.LoadingType LoadingType { get; set; }

        /// <summary>Id of the last entity of the previous block; null for the first block.</summary>
        public System.Guid? LastLoadedId { get; set; }

        /// <summary>True when the load is paged by the input threshold (blocks of InputThreshold rows after LastLoadedId).</summary>
        public bool RespectThreshold { get; set; }

        /// <summary>Internal id of the last row of the previous block; 0 for the first block.</summary>
        public long LastInternalId { get; set; }

        /// <summary>The input threshold of the load: rows of a block (Value) and blocks allowed (BlockValue); null when the load has none.</summary>
        public Lanlavik.PV.Common.Threshold.Threshold InputThreshold { get; set; }

        /// <summary>How quantities are converted between units as they are loaded.</summary>
        public Lanlavik.PV.Common.List.Unit.UnitConversionMode UnitConversionMode { get; set; }

        /// <summary>How the data is taken when farm groups are merged.</summary>
        public Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel MergeLevel { get; set; }

        /// <summary>Whether the user's rights restrict what is loaded.</summary>
        public bool? ApplyRights { get; set; }

        /// <summary>Whether only the data in use is loaded.</summary>
        public bool? OnlyLoadUsed { get; set; }

        /// <summary>The kinds of data loaded (referential, user...).</summary>
        public DataKinds DataKinds { get; set; }

        /// <summary>A copy of the filter: its own loading type, threshold and last loaded id, the same settings and ids.</summary>
        public virtual FilterBase Clone() => (FilterBase)MemberwiseClone();

        /// <summary>A new filter of the same kind, with nothing set.</summary>
        public FilterBase CreateEmpty() => (FilterBase)System.Activator.CreateInstance(GetType());
    }
}
