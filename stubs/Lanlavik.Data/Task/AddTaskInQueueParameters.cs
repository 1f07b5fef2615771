// Stand-in for the maker's framework class Lanlavik.Data.Task.AddTaskInQueueParameters: a task to put in the task queue:
// which task, for which domain and owner, how it is launched and with which token.
using System;

namespace Lanlavik.Data.Task
{
    public class AddTaskInQueueParameters
    {
        public Guid TaskId { get; set; }

        public int DomainId { get; set; }

        public string LaunchingCommand { get; set; }

        public string LaunchingParameters { get; set; }

        public Guid OwnerId { get; set; }

        public string OwnerInfos { get; set; }

        public TaskPriority Priority { get; set; }

        /// <summary>The identity the task runs with ("UserId=...;ClientId=..."): two entries of a task with one token are the same.</summary>
        public string Token { get; set; }

        public string TreatmentReportComment { get; set; }

        public string TreatmentReportUserCode { get; set; }
    }
}
