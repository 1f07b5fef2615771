using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>Filter of the secondary map objects.</summary>
    public class SecondaryObjectFilter : FilterBase
    {
        /// <summary>Level (farm group or sheet) the secondary objects are linked at.</summary>
        public RightLinkLevel SheetRightLinkLevel { get; set; }

        public Guid SheetId { get; set; }

        public List<Guid> AssociatedCauses { get; set; }

        public List<Rectangle2d> Intersecting { get; set; }

        public List<Rectangle2d> NotIntersecting { get; set; }
    }
}
