using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A list of PV tasks.</summary>
    public class TaskPVCollection : List<TaskPV>
    {
    }
}
