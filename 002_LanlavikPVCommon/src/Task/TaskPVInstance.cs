using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>A PV task set up by a user: its parameters, transport and variables.</summary>
    public class TaskPVInstance
    {
    }
}
