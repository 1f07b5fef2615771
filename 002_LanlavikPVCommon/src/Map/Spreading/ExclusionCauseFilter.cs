/*
 * Filters exclusion causes by an optional sheet, an optional bounding rectangle and a list of
 * object business kind ids, on top of the FilterBase criteria.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the exclusion causes.</summary>
    public class ExclusionCauseFilter : FilterBase
    {
        public Guid? SheetId { get; set; }

        public Rectangle2d? GeometryBounding { get; set; }

        public List<Guid> ObjectBusinessKindIds { get; set; }
    }
}
