using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    public class TaskPVBusinessSyntheticLoggingCollection : List<TaskPVBusinessSyntheticLogging>
    {
    }
}
