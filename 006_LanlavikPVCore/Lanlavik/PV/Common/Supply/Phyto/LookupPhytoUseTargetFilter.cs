using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Filter of the phyto use targets: referential or user data, by ids, a code or a text.</summary>
    public class LookupPhytoUseTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public string CodeToLoad { get; set; }

    }
}
