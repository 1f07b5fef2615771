namespace Lanlavik.PV.Common.Task
{
    /// <summary>Kind of a technical entry of a task log.</summary>
    public enum TaskPVTechnicalLogKind
    {
        Default = 0,
        Debug = 1,
        Info = 2,
        Error = 3
    }
}
