using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Filter of the fertilization list data of a lookup list: the kinds of lists, the ids to load, a text.</summary>
    public class LookupFertiListDataFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public List<FertiListDataKind> FertiListDataKinds { get; set; }

        public FertiListInfoLevel FertiListInfoLevel { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }

        public string FilterValue { get; set; }
    }
}
