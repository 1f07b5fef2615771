using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>What ceiling summaries are loaded for: the plots, and the action statuses (flags) whose doses count.</summary>
    public class FertiCeilingParameters
    {
        public HashSet<Guid> PlotIds { get; set; }

        public ActionStatuses ActionStatus { get; set; }
    }
}
