// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.Scheduling: a request to schedule a task for a domain.
using System;

namespace Lanlavik.Progiciel.Task
{
    public class Scheduling
    {
        public int DomainId { get; set; }

        public Guid TaskId { get; set; }

        public DateTime BeginDate { get; set; }

        public string EMailTo { get; set; }

        public string EMailToWhenFailed { get; set; }
    }
}
