namespace Lanlavik.PV.Common
{
    /// <summary>Kind of a technical log of a task run (stored as TaskPVTechnicalLogKindId).</summary>
    public enum TaskPVTechnicalLogKind
    {
        Default = 0,
        Debug = 1,
        Info = 2,
        Error = 3
    }
}
