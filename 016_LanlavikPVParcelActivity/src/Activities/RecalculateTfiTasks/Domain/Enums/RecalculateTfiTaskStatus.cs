namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Enums;

/// <summary>
/// Représente les états de la tâche du recalcul des TFI.
/// </summary>
/// <remarks>
/// Les valeurs sont contraintes par la base de données.<br/>
/// </remarks>
public enum RecalculateTfiTaskStatus
{
    /// <summary>
    /// The numeric values are stored by the database, so existing numbers must not be renumbered or
    /// reused.
    /// </summary>
    Pending = 0,
    Running = 1,
    Completed = 2,
    Failed = 3
}
