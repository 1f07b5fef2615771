using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A technical log of a task run.</summary>
    public class TaskPVTechnicalLogging
    {
    }
}
