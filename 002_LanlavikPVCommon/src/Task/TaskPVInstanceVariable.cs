using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A variable of a task instance.</summary>
    public class TaskPVInstanceVariable
    {
        public Guid VariableId { get; set; }

        public List<string> Values { get; set; }
    }
}
