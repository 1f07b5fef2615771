using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    /// <summary>
    /// A variety code and the Mileos plots grown with it.
    /// </summary>
    public class VarietyPlots
    {
        public string VarietyCode { get; set; }

        public HashSet<Guid> PlotIds { get; set; }
    }
}
