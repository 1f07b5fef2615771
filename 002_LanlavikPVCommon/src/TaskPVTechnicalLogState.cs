namespace Lanlavik.PV.Common
{
    /// <summary>State of a technical log of a task run (stored as TaskPVTechnicalLogStateId; 007 stores Undetermined and compares BusinessError).</summary>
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
