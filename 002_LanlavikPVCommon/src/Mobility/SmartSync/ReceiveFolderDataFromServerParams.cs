namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>A package of the JSON prepared for a smartphone: its synchronisation task, number and concept.</summary>
    public class ReceiveFolderDataFromServerParams : TaskIdParams
    {
        public int PackageNumber { get; set; }

        public string ConceptName { get; set; }
    }
}
