using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention plot harvest with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteInterventionPlotHarvest : JsonInterventionPlotHarvest
    {
        public List<JsonInterventionPlotHarvestMovement> JsonInterventionPlotHarvestMovements { get; set; }
    }
}
