namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// One run of a task, with how its files travel and to whom its report is mailed.
    /// </summary>
    public class TaskPVInstance
    {
        public TaskPVInstanceTransportParams TransportParameters { get; set; }

        public TaskPVInstanceMailParams TransportMail { get; set; }
    }
}
