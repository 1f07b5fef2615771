using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    public class TaskPVTechnicalLoggingCollection : List<TaskPVTechnicalLogging>
    {
    }
}
