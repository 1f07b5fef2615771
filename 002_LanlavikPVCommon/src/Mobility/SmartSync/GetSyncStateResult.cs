namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>State of a synchronisation task: its queue status, whether it started or ended, and its current step and percent.</summary>
    public class GetSyncStateResult
    {
        public int TaskState { get; set; }

        public bool HasTaskStarted { get; set; }

        public bool HasTaskEnded { get; set; }

        public string SyncCurrentStep { get; set; }

        public int? SyncCurrentPercent { get; set; }
    }
}
