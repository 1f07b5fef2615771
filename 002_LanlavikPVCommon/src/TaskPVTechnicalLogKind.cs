namespace Lanlavik.PV.Common
{
    /// <summary>Kind of a technical log of a task run (stored as TaskPVTechnicalLogKindId).</summary>
    public enum TaskPVTechnicalLogKind
    {
        Default = 0,
        Error = 1
    }
}
