using System;
using Lanlavik.PV.Common.Loader;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>
    /// Base of the business filters: what to load and how (whole or by block).
    /// </summary>
    public class FilterBase
    {
        /// <summary>What the load returns.</summary>
        public FilterInfoLevels FilterInfoLevels { get; set; }

        /// <summary>Whole load or block by block.</summary>
        public LoadingType LoadingType { get; set; }

        /// <summary>Id of the last entity of the previous block; null for the first block.</summary>
        public Guid? LastLoadedId { get; set; }

        /// <summary>Internal id of the last row of the previous block; 0 for the first block.</summary>
        public long LastInternalId { get; set; }

        /// <summary>Number of rows of a block.</summary>
        public int? InputThreshold { get; set; }
    }
}
