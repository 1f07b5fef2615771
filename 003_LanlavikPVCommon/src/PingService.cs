using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Service de Ping
    /// </summary>
    public class PingService : ServiceBase, IPingService
    {
        /// <summary>
        /// Retourne toujours true
        /// </summary>
        public bool Send()
        {
            // No check or I/O happens here, so a true answer only shows that the service call
            // reached this method.
            return true;
        }
    }
}
