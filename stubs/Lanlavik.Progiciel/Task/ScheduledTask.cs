// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.ScheduledTask: a task the task manager has scheduled.
using System;

namespace Lanlavik.Progiciel.Task
{
    public class ScheduledTask
    {
        /// <summary>Id of the schedule (the ScheduledTaskSetting) the task runs on.</summary>
        public Guid ScheduledTaskSettingId { get; set; }

        public Guid TaskId { get; set; }

        public int DomainId { get; set; }

        public DateTime? NextExecutionDate { get; set; }
    }
}
