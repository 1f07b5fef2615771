using System;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The farm group of a farm as the fertilizing services (the plans to update) ask for it: the connection and the
    /// result are optional.
    /// </summary>
    public partial class FarmDalService
    {
        /// <summary>
        /// Get a farm group, by <see cref="GetFarmGroupId(Guid, Connect, BusinessResult)"/>.
        /// </summary>
        /// <param name="farmId">The farm id</param>
        /// <param name="connect">connect of database (null: a connection of its own), a Connect</param>
        /// <param name="businessResult">business result (null: SQL errors are only reported by the Guid.Empty answer)</param>
        /// <returns>Farm group Id; Guid.Empty when the farm is not in the current domain or the query fails</returns>
        public static Guid GetFarmGroupId(Guid farmId, ConnectBase connect = null, BusinessResult businessResult = null)
        {
            return GetFarmGroupId(farmId, (Connect)connect, businessResult);
        }
    }
}
