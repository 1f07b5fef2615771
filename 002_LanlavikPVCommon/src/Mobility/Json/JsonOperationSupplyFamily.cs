namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A operation supply family as the mobile synchronisation JSON carries it.</summary>
    public class JsonOperationSupplyFamily
    {
        public string OperationId { get; set; }

        public string SupplyFamilyId { get; set; }
    }
}
