using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupTargetFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int CurrentTargetKindId { get; set; }

        public bool CanCreateUserDataFromReferential { get; set; }

        public object Families { get; set; }

        public object FilterValueMinLength { get; set; }

        public List<Guid> SelectedLookupTargetIds { get; set; }

        public object SupplyCategories { get; set; }

        public object ThirdKinds { get; set; }

        public object CropInfoLevels { get; set; }

        public bool DisplayAllOnList { get; set; }
    }
}
