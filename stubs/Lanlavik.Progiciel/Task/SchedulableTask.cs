// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.SchedulableTask: a task an application lets its users schedule.
using System;

namespace Lanlavik.Progiciel.Task
{
    public class SchedulableTask
    {
        public string ApplicationName { get; set; }

        public string Culture { get; set; }

        public Guid TaskId { get; set; }

        public string TaskTypeLabel { get; set; }

        public string Version { get; set; }

        /// <summary>The task may run on a database older than the application.</summary>
        public bool CanBeUsedOnBasesOfLowerVersion { get; set; }

        /// <summary>The task may run on a database of the application's version.</summary>
        public bool CanBeUsedOnBasesOfSameVersion { get; set; }
    }
}
