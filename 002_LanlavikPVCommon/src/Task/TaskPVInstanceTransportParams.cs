using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>How the files of a task instance are carried.</summary>
    public class TaskPVInstanceTransportParams
    {
        public Lanlavik.PV.Common.Transfert.TransportKind TransportKind { get; set; }

        public TaskPVInstanceParameterType TaskPVInstanceParameterType { get; set; }

        public string Parameters { get; set; }

        public string FileName { get; set; }
    }
}
