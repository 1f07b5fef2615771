using Lanlavik.PV.Common.Export;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>Transport settings of a task run (the file to fetch and how).</summary>
    public class TaskPVInstanceTransportParams
    {
        public string FileName { get; set; }

        /// <summary>Query parameters passed to the transport.</summary>
        public string Parameters { get; set; }

        public TransportKind TransportKind { get; set; }

        public TaskPVInstanceParameterType TaskPVInstanceParameterType { get; set; }
    }
}
