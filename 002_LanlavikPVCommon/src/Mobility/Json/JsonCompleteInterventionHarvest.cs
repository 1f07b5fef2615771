using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention harvest with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteInterventionHarvest : JsonInterventionHarvest
    {
        public List<JsonCompleteInterventionPlotHarvest> JsonCompleteInterventionPlotHarvests { get; set; }
    }
}
