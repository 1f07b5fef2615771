namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Number of JSON packages of one concept that a synchronisation task holds.</summary>
    public class ConceptPackageCount
    {
        public string ConceptName { get; set; }

        public int Count { get; set; }
    }
}
