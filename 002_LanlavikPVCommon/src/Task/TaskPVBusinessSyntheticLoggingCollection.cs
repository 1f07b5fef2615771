using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>The summary business logs of a task run.</summary>
    public class TaskPVBusinessSyntheticLoggingCollection : List<TaskPVBusinessLogging>
    {
    }
}
