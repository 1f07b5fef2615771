using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A PV task: what it does and when it runs.</summary>
    public class TaskPV
    {
    }
}
