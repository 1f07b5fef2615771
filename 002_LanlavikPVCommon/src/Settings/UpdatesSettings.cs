namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Settings of the referential updates: when the REFERENTIAL_UPDATE task runs and whether it is available
    /// (read from and saved to the task; SettingsId is the task's id).</summary>
    public class UpdatesSettings : SettingsBase
    {
        public TaskPVExecutionMode UpdatesMode { get; set; }

        public int IsAvailable { get; set; }
    }
}
