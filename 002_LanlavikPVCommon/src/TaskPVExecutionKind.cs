namespace Lanlavik.PV.Common
{
    /// <summary>How a PV task is run: by the task scheduler as planned (Regular), launched at once from the client
    /// (Exec), run directly by the server (Direct), or a task that only stands for another entity and is never run
    /// (Internal, the task of a printed document). Numbers chosen: the first commit names the kinds only.</summary>
    public enum TaskPVExecutionKind
    {
        Regular = 0,
        Exec = 1,
        Direct = 2,
        Internal = 3
    }
}
