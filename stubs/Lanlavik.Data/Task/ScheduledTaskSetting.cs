// Stand-in for the maker's framework class Lanlavik.Data.Task.ScheduledTaskSetting: when and how often a task is launched.
using System;

namespace Lanlavik.Data.Task
{
    public class ScheduledTaskSetting
    {
        public Guid Id { get; set; }

        public int DomainId { get; set; }

        public Guid TaskId { get; set; }

        public Guid? OwnerId { get; set; }

        public string OwnerInfos { get; set; }

        public string LaunchingParameters { get; set; }

        public string LaunchingCommand { get; set; }

        public string Token { get; set; }

        /// <summary>Addresses told when the task has run.</summary>
        public string EMailTo { get; set; }

        /// <summary>Addresses told when the task has failed.</summary>
        public string EMailToWhenFailed { get; set; }

        public DateTime BeginDate { get; set; }

        public DateTime? NextExecutionDate { get; set; }

        public bool IsDisabled { get; set; }

        public short? MonthsFrequency { get; set; }

        public DaysOfWeek? DaysOfWeek { get; set; }

        public TaskPriority Priority { get; set; }

        public DateTime MinDate { get; set; }

        public DateTime MaxDate { get; set; }

        public short? MinutesFrequency { get; set; }
    }
}
