namespace Lanlavik.PV.Common.Task
{
    /// <summary>Outcome reported by a task log entry.</summary>
    public enum TaskPVTechnicalLogState
    {
        None = 0,
        Valid = 1,
        Warning = 2,
        BusinessError = 3,
        Cancel = 4,
        Undetermined = 5
    }
}
