/*
 * Loads and saves external variable mappings for a destination sheet, scoped to the current third.
 * Each method opens a DataAccessSession bound to its BusinessResult and resolves the third's id
 * from that session's connection. It then hands the connection and the same result to an
 * ExternalVarMappingSettingsDalService, so every step reports into one result. The session is
 * completed only when that result still reports success after the DAL call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Copy
{
    /// <summary>
    /// it defines all operations for a IExternalVarMappingSettingsService
    /// </summary>
    [Lanlavik.ServiceModel.ContractFactory(typeof(ExternalVarMappingSettingsService))]
    public class ExternalVarMappingSettingsService : Lanlavik.ServiceModel.ServiceBase, IExternalVarMappingSettingsService
    {

        #region Implémentation de IExternalVarMappingSettingsService

        /// <summary>
        /// External var mapping load
        /// </summary>
        /// <param name="dstSheetId">the id of fiche</param>
        /// <returns>the list of external variable mappings</returns>
        public BusinessResult<List<ExternalVariableMapping>> Load(System.Guid dstSheetId)
        {
            BusinessResult<List<ExternalVariableMapping>> result = new BusinessResult<List<ExternalVariableMapping>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The third id is looked up before the DAL call and passed to it along with
                // dstSheetId; the lookup reports into result, and the DAL call runs whether or not
                // the lookup succeeded.
                System.Guid idThird = Lanlavik.PV.Common.PVContextService.GetCurrentThird(session.Connection as Lanlavik.Progiciel.Data.Connect, result);
                ExternalVarMappingSettingsDalService dalService = new ExternalVarMappingSettingsDalService();
                dalService.Connect = session.Connection as Progiciel.Data.Connect;
                // Because the DAL is given this same result object, anything it records there is
                // seen by the IsSuccess check below.
                dalService.Br = result;

                // Value is set from whatever the DAL returns, regardless of success; IsSuccess
                // tells the caller whether the load went through.
                result.Value = dalService.Load(dstSheetId, idThird);
                if (result.IsSuccess)
                    session.Complete();

            }
            return result;
        }

        /// <summary>
        /// Save external variable mappings into the database.
        /// </summary>
        /// <param name="dstSheetId">the id of fiche</param>
        /// <param name="variables">variables to save</param>
        /// <returns>Business Result</returns>
        public BusinessResult Save(System.Guid dstSheetId, IList<ExternalVariableMapping> variables)
        {
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                System.Guid idThird = Lanlavik.PV.Common.PVContextService.GetCurrentThird(session.Connection as Lanlavik.Progiciel.Data.Connect, result);
                ExternalVarMappingSettingsDalService dalService = new ExternalVarMappingSettingsDalService();
                dalService.Connect = session.Connection as Progiciel.Data.Connect;
                dalService.Br = result;

                // Mappings with a null ExternalVarName are dropped before saving. For example,
                // three mappings with one unnamed send two to the DAL. Where is deferred, so the
                // filter runs as the DAL enumerates it, and a null variables list makes Where
                // throw ArgumentNullException.
                dalService.Save(dstSheetId, idThird, variables.Where(item => (item.ExternalVarName != null)));

                // If any step recorded a failure, the using block disposes the session without
                // Complete having been called.
                if (result.IsSuccess)
                    session.Complete();
            }
            return result;
        }
        #endregion
    }
}
