/*
 * Extends the flat JsonIntervention with the intervention's children nested as lists, so one
 * object holds an intervention and everything attached to it.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention with its children, as the mobile synchronisation JSON is read back.</summary>
    public class JsonCompleteIntervention : JsonIntervention
    {
        /// <summary>
        /// No list is created here, so each stays null until the JSON or a caller assigns it.
        /// </summary>
        public List<JsonInterventionDocument> JsonInterventionDocuments { get; set; }

        /// <summary>
        /// Equipment, harvest, labour and supply children use their Complete variants, while
        /// documents and plots keep the plain JSON types.
        /// </summary>
        public List<JsonCompleteInterventionEquipment> JsonInterventionEquipments { get; set; }

        public List<JsonCompleteInterventionHarvest> JsonInterventionHarvests { get; set; }

        public List<JsonCompleteInterventionLabour> JsonInterventionLabours { get; set; }

        public List<JsonInterventionPlot> JsonInterventionPlots { get; set; }

        public List<JsonCompleteInterventionSupply> JsonInterventionSupplies { get; set; }

    }
}
