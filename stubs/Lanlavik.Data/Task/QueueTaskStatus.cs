// Stand-in for the maker's framework enum Lanlavik.Data.Task.QueueTaskStatus: the state of a queued task; the data value is its code.
namespace Lanlavik.Data.Task
{
    public enum QueueTaskStatus
    {
        [EnumValueDescription("Undefined", "Undefined")]
        Undefined,
        [EnumValueDescription("Waiting", "Waiting")]
        Waiting,
        [EnumValueDescription("Running", "Running")]
        Running,
        [EnumValueDescription("Cancelling", "Cancelling")]
        Cancelling
    }
}
