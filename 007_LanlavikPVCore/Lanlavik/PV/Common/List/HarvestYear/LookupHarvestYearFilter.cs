using Lanlavik.IC.Core.Geometries;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class LookupHarvestYearFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object SheetRightLinkLevel { get; set; }

        public bool GetOnlyVisible { get; set; }

        public object GeometryType { get; set; }

        public bool AllType { get; set; }

        public List<GeometryType> ObjectKinds { get; set; }

        public int SheetBusinessKindId { get; set; }

        public bool VisibleOnly { get; set; }

        public string InseeCode { get; set; }

        public bool DiscardOneHarvestYear { get; set; }

        public object HarvestYearIdToDiscard { get; set; }
    }
}
