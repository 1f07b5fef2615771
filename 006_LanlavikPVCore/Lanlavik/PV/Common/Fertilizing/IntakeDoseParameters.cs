using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What intake doses are computed for: plots, action status, and the elements, fertilizer kinds and dose
    /// kinds wanted (flags: one dose is given for each selected combination).</summary>
    public class IntakeDoseParameters
    {
        public HashSet<Guid> PlotIds { get; set; }

        public ActionStatuses ActionStatus { get; set; }

        public FertiElements FertiElements { get; set; }

        public FertilizerKinds FertilizerKinds { get; set; }

        public IntakeDoseKinds IntakeDoseKinds { get; set; }
    }
}
