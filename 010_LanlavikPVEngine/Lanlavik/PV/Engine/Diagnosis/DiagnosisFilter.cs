using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>What a diagnosis runs on: the ids handed to its stored procedure as table parameters.</summary>
    public class DiagnosisFilter
    {
        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmLaborIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> IsletIds { get; set; }

        public List<Guid> ActionIds { get; set; }

        public List<int> ActionStatusIds { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>Set by the plot diagnosis test screen: the names of the procedures run are traced.</summary>
        public bool? IsLauchingFromPlotDiagnosticTest { get; set; }

        public bool? IsProdEnvironment { get; set; }
    }
}
