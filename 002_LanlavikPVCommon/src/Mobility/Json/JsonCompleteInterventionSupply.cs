using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention supply with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteInterventionSupply : JsonInterventionSupply
    {
        public List<JsonInterventionPlotSupply> JsonInterventionSupportProdFacts { get; set; }
    }
}
