using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Rootstock
{
    /// <summary>
    /// DettailRootstock service class
    /// </summary>
    public class InputRootstockService: ServiceBase, IInputRootstockService
    {
        #region Services

        /// <summary>
        /// Create new rootstock
        /// </summary>
        /// <param name="rootstocks">Rootstocks to add in database</param>
        /// <returns>Business result of the operation</returns>
        public BusinessResult AddRootstocks(RootstockCollection rootstocks)
        {
            RootstockFilter rootstockFilter = new RootstockFilter();
            BusinessResult bsr = new BusinessResult();

            // Only name uniqueness is checked here; any violation found skips the insert and the
            // method returns the result unchanged.
            RootstockRuleService.CheckRootstocks(rootstocks, bsr);

            if (!bsr.HasViolations())
            {
                // The outer session is opened without a connection and its connection is handed
                // down, so the aspect and rootstock inserts commit only if this session completes.
                using (DataAccessSession<SqlDataExceptionHandler<object>> dal = new DataAccessSession<SqlDataExceptionHandler<object>>(bsr))
                {
                    Progiciel.Data.Connect connectPv = dal.Connection as Progiciel.Data.Connect;
                    RootstockDalService.AddRootstocks(rootstockFilter, rootstocks, connectPv, bsr);

                    // Not completing the session on failure leaves nothing committed, even rows
                    // inserted before the failing one.
                    if (bsr.IsSuccess)
                        dal.Complete();
                }
            }

            return bsr;
        }

        /// <summary>
        /// Loads a list of all rootstocks
        /// </summary>
        /// <returns>Business result of the operation with the RootstockCollection</returns>
        public BusinessResult<RootstockCollection> LoadRootstocks(RootstockFilter rootstockFilter, ConnectBase connect)
        {
            var result = new BusinessResult<RootstockCollection>();
            // The collection is returned even when loading failed; callers must check the result
            // for violations before trusting it.
            result.Value = RootstockDalService.LoadRootstocks(rootstockFilter, connect, result);
            return result;
        }

        /// <summary>
        /// Delete rootstocks
        /// </summary>
        /// <param name="rootstockIds">List of rootstocksIds to delete</param>
        /// <returns>Business result of the operation</returns>
        public BusinessResult DeleteRootstocks(List<System.Guid> rootstockIds)
        {
            RootstockFilter rootstockFilter = new();
            BusinessResult businessResult = new BusinessResult();

            // No uniqueness or rule check runs before deletion; rootstocks still in use are hidden
            // by the DAL instead of removed.
            RootstockDalService.DeleteRootstocks(rootstockFilter, rootstockIds, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Update rootstocks
        /// </summary>
        /// <param name="rootstocks">Rootstocks to update</param>
        /// <returns>Business result of the operation</returns>
        public BusinessResult UpdateRootstocks(RootstockCollection rootstocks)
        {
            BusinessResult result = new BusinessResult();
            RootstockFilter rootstockFilter = new RootstockFilter();

            // Names are rechecked against the database excluding each rootstock's own Id, so
            // keeping an unchanged name is not flagged as a duplicate.
            RootstockRuleService.CheckRootstocks(rootstocks, result);

            if (!result.HasViolations())
                RootstockDalService.UpdateRootstocks(rootstockFilter, rootstocks, result);

            return result;
        }

        #endregion Services
    }
}
