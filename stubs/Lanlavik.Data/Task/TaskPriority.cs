// Stand-in for the maker's framework enum Lanlavik.Data.Task.TaskPriority: the priority of a queued task.
namespace Lanlavik.Data.Task
{
    public enum TaskPriority
    {
        Lowest,
        Normal,
        High,
        Low = 3
    }
}
