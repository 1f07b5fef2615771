namespace Lanlavik.PV.Common.Task
{
    /// <summary>Kind of the parameters of a task instance transport.</summary>
    public enum TaskPVInstanceParameterType
    {
        Parameters = 0,
        BO = 1
    }
}
