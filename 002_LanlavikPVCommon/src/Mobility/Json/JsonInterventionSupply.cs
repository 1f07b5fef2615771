namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention supply as the mobile synchronisation JSON carries it.</summary>
    public class JsonInterventionSupply
    {
        /// <summary>The ids ("B" format) of the supply's batch numbers, joined by ';'.</summary>
        public string SupplyBatchNumberIds { get; set; }

        public string InterventionId { get; set; }

        public string SupplyId { get; set; }
    }
}
