using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Filter of the reference lines.</summary>
    public class ReferenceLineFilter : FilterBase
    {
        /// <summary>Which lines are kept, by what they are attached to.</summary>
        public ReferenceLineAttachment ReferenceLineAttachment { get; set; }

        /// <summary>Plots whose lines are kept.</summary>
        public List<Guid> PlotIds { get; set; }

        /// <summary>Guidances whose lines are kept (null: all).</summary>
        public List<Guid> GuidanceIds { get; set; }
    }
}
