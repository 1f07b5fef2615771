using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Filter of the fertilization list data of a lookup list: the kinds of lists, the ids to load, a text.</summary>
    public class LookupFertiListDataFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LookupFertiListDataFilter()
        {
        }

        /// <summary>A filter of the loading level and information level given.</summary>
        public LookupFertiListDataFilter(LoadingLevel loadingLevel, FertiListInfoLevel fertiListInfoLevel)
        {
            LoadingLevel = loadingLevel;
            FertiListInfoLevel = fertiListInfoLevel;
        }

        public List<FertiListDataKind> FertiListDataKinds { get; set; }

        public FertiListInfoLevel FertiListInfoLevel { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }

    

        /// <summary>The values left out of the list (chosen already).</summary>
        public HashSet<Guid> ExcludedValueIds { get; set; }

        /// <summary>The ferti method whose list values are asked for.</summary>
        public int? MethodId { get; set; }

        /// <summary>The user's own values are asked for (not the method's).</summary>
        public bool IsCustom { get; set; }
    }
}
