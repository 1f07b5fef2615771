namespace Lanlavik.PV.Common
{
    /// <summary>State of a technical log of a task run.</summary>
    public enum TaskPVTechnicalLogState
    {
        None = 0,
        Valid = 1,
        Warning = 2,
        Cancel = 3
    }
}
