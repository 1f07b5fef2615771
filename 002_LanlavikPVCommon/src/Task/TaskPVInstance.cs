using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A PV task set up by a user: its parameters, transport and variables.</summary>
    public class TaskPVInstance
    {
        public Guid Id { get; set; }

        public TaskPV TaskPV { get; set; }

        public Guid TaskQueueId { get; set; }

        public Lanlavik.Data.Task.QueueTaskStatus QueueTaskStatus { get; set; }

        public TaskPVInstanceTransportParams TransportParameters { get; set; }

        public TaskPVInstanceMailParams TransportMail { get; set; }

        public List<TaskPVInstanceVariable> TaskPVInstanceVariables { get; set; }

        /// <summary>Appended to the queue token, so that two orders of the same subscriber and service give the same token (e.g. ";SubscriberDomainId=12;ServiceId=34").</summary>
        public string TokenUnicityCriterion { get; set; }
    }
}
