namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The count of unsynchronised rows a synchronisation concept allows (PV.SyncThresholdParameter).</summary>
    public class SyncThresholdParameter
    {
        public SyncConcept Concept { get; set; }

        public int Threshold { get; set; }
    }
}
