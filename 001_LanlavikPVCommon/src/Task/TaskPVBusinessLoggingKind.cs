namespace Lanlavik.PV.Common.Task
{
    /// <summary>Order given to a business entry of a task log by what it reports.</summary>
    public enum TaskPVBusinessLoggingKind
    {
        Function = 1
    }
}
