using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention labour with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteInterventionLabour : JsonInterventionLabour
    {
        public List<JsonInterventionPlotLabour> JsonInterventionSupportProdFacts { get; set; }
    }
}
