namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A operation labour as the mobile synchronisation JSON carries it.</summary>
    public class JsonOperationLabour
    {
        public string LabourId { get; set; }

        public string OperationId { get; set; }
    }
}
