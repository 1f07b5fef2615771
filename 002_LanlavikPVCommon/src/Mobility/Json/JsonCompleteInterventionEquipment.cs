using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention equipment with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteInterventionEquipment : JsonInterventionEquipment
    {
        public List<JsonInterventionPlotEquipment> JsonInterventionSupportProdFacts { get; set; }
    }
}
