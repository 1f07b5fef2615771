using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A business log line of a task run.</summary>
    public class TaskPVBusinessLogging
    {
    }
}
