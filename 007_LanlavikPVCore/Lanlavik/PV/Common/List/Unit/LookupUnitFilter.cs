using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class LookupUnitFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public string CodeToLoad { get; set; }

        public UnitUsageKinds UnitUsageKinds { get; set; }

        public object UnitVisibility { get; set; }

        public UnitKinds UnitKinds { get; set; }

        /// <summary>True when the lookup shows its footer's notifier (the add-a-unit link).</summary>
        public bool HasFooterNotifier { get; set; }
    }
}
