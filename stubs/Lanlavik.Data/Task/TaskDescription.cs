// Stand-in for the maker's framework class Lanlavik.Data.Task.TaskDescription: a task given to the task manager.
using System;

namespace Lanlavik.Data.Task
{
    public class TaskDescription
    {
        public Guid Id { get; set; }

        public int DomainId { get; set; }

        public Guid TaskTypeId { get; set; }

        public Guid TaskGroupId { get; set; }
    }
}
