using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>How the files of a task instance are carried.</summary>
    public class TaskPVInstanceTransportParams
    {
    }
}
