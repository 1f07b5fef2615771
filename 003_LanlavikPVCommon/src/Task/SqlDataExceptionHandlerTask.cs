using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>Implémentation du gestionnaire de violations de base de données concernant les instances de tâches advizeh.</summary>
    internal class SqlDataExceptionHandlerTaskInstance : SqlDataExceptionHandler<TaskPVInstance>
    {
    }
    /// <summary>Implémentation du gestionnaire de violations de base de données concernant les tâches advizeh.</summary>
    internal class SqlDataExceptionHandlerTask : SqlDataExceptionHandler<TaskPV>
    {
    }
}
