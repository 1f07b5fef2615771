// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskReport: the report of a run of a task.
namespace Lanlavik.Progiciel.Task
{
    public class TaskReport
    {
        public int DomainId { get; set; }

        public string Content { get; set; }
    }
}
